using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace CyveTix.App
{
    /// <summary>
    /// Upload content that reports how many bytes of it have been sent, every bufferSize bytes,
    /// with the number of the file it carries.
    /// </summary>
    public class ProgressableStreamContent : HttpContent
    {
        private readonly HttpContent _content;
        private readonly int _bufferSize;
        private readonly Action<long, long, int> _progress;

        public ProgressableStreamContent(HttpContent content, int bufferSize, Action<long, long, int> progress)
        {
            _content = content;
            _bufferSize = bufferSize;
            _progress = progress;
            foreach (var header in content.Headers)
            {
                Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        public int FileNumber { get; set; }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var buffer = new byte[_bufferSize];
            TryComputeLength(out var total);
            var sent = 0L;
            // The body stays open and is read from its start each time: the handler sends it again
            // after the server's 401 challenge.
            var source = await _content.ReadAsStreamAsync();
            if (source.CanSeek)
            {
                source.Position = 0;
            }

            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await stream.WriteAsync(buffer, 0, read);
                sent += read;
                _progress?.Invoke(sent, total, FileNumber);
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            var contentLength = _content.Headers.ContentLength;
            length = contentLength ?? -1;
            return contentLength.HasValue;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _content.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
