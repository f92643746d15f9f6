using System;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;

namespace CyveTix.Synergy.DataSources
{
    /// <summary>
    /// The pictures of items, accounts and contacts, read from the Synergy site's image page like
    /// the employee pictures of the base data source. An empty server address gives no picture.
    /// </summary>
    public class ImageDataSource : BaseImageDataSource, IImageDataSource
    {
        private readonly ISynergyConnection _connection;

        public ImageDataSource(ISynergyConnection connection) : base(connection)
        {
            _connection = connection;
        }

        public Task<byte[]> GetItemImageAsync(string itemCode)
        {
            return GetSysImageAsync("Table=items&IDCol=itemcode&FileCol=PictureFileName&Col=Picture&NoCache=1&ID=" + Uri.EscapeDataString(itemCode ?? string.Empty));
        }

        /// <summary>
        /// The account type is not needed to find the picture; it only decides the default picture.
        /// </summary>
        public Task<byte[]> GetAccountImageAsync(Guid accountId, string accountType)
        {
            return GetSysImageAsync("Table=cicmpy&IDCol=cmp_wwn&FileCol=LogoFileName&Col=Logo&NoCache=1&ID=" + accountId);
        }

        public Task<byte[]> GetContactImageAsync(Guid contactId)
        {
            return GetSysImageAsync("Table=cicntp&IDCol=cnt_id&FileCol=PictureFileName&Col=picture&NoCache=1&ID=" + contactId);
        }

        private async Task<byte[]> GetSysImageAsync(string query)
        {
            if (string.IsNullOrWhiteSpace(_connection.Url))
            {
                return null;
            }

            return await GetImageOnlineAsync(new Uri(_connection.Url + "/docs/SysImage.aspx?" + query));
        }
    }
}
