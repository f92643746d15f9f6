// Stand-in for the business server: the JSON /api routes for chat, social and files.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static class Api
    {
        public static async Task Handle(HttpContext ctx, string route, string body, string user)
        {
            await Program.Error(ctx, 404, "No route " + route + ".");
        }
    }
}
