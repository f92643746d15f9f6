/*
 * Supplies employee, contact, account and item images as byte arrays, reading the local SQL cache
 * first. Each Load method looks up its id in a cache table and returns the stored bytes when they
 * are non-empty. Otherwise it asks the image data source, stores a successful download with the
 * current time, and returns an embedded default picture when nothing comes back or a step throws.
 * Initialize runs the base setup and then trims the account, generic and item image tables, in
 * that order.
 */
using CyveTix.DataSources;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CyveTix.App.DataSources;
using IImageEngine = CyveTix.Synergy.Interfaces.IImageEngine;

namespace CyveTix.Synergy.DataSources
{
	public class ImageEngine : CoreImageEngine, IImageEngine
	{
		readonly IImageDataSource _imageDataSource;
		readonly ISqlDataSource _sqlDataSource;

		public ImageEngine(IImageDataSource imageDataSource, IBaseImageDataSource baseImageDataSource, ISqlDataSource sqlDataSource, IReachability reachability) : base(baseImageDataSource, sqlDataSource, reachability)
		{
			_imageDataSource = imageDataSource;
			_sqlDataSource = sqlDataSource;
		}

		/// <summary>
		/// Each trim step waits for the previous one. An exception from the account or item trim
		/// leaves Initialize and skips the steps after it. The generic trim swallows its own
		/// errors.
		/// </summary>
		public override async Task Initialize()
		{
			await base.Initialize();
			await LimitAccountImages();
			await LimitGenericImages();
			await LimitItemImages();
		}

		public async Task<byte[]> LoadEmployeeImageAsync(int employeeId)
		{
			try
			{
				// A cached image older than one day is still returned at once. When
				// HasFreeInternetConnection allows, a refresh starts without being awaited, so the
				// newer picture appears only on a later call.
				var employeeImage = await _sqlDataSource.Connection.FindAsync<DbEmployeeImage>(employeeId);

				if (employeeImage?.Image != null && employeeImage.Image.Length > 0)
				{
					var today = DateTime.Now;

					if (today.CompareTo(employeeImage.DownloadedDate.AddDays(1)) > 0 && HasFreeInternetConnection())
					{
						UpdateFromSynergy(employeeId);
					}

					return employeeImage.Image;
				}
			}
			catch (Exception) { }

			// Reached on a cache miss, an empty stored image or any lookup error.
			return await CheckSynergyForEmployee(employeeId);
		}
		
		/// <summary>
		/// As an async void method it cannot be awaited by the caller. Clear runs only after the
		/// delete has finished.
		/// </summary>
		public async void ClearEmployeeImageFromDBAndMemory(int employeeId)
		{
			await _sqlDataSource.Connection.DeleteAsync<DbEmployeeImage>(employeeId.ToString());
			Clear();
		}

		public string GetEmployeeImageUrl(int employeeId)
		{
			return _imageDataSource.GetEmployeeImageUrl(employeeId);
		}
		
		public async Task<byte[]> LoadContactImageAsync(Guid contactId)
		{
			// Contacts share the DbAccountImage table with accounts, keyed by the Guid's default
			// string form.
			var id = $"{contactId}";

			try
			{
				var contactImage = await _sqlDataSource.Connection.FindAsync<DbAccountImage>(id);

				if (contactImage?.Image != null && contactImage.Image.Length > 0)
				{
					return contactImage.Image;
				}
			}
			catch (Exception) { }

			return await CheckSynergyForAccountOrContact(contactId, "CONTACT");
		}

		public async Task<byte[]> LoadItemImageAsync(string itemCode)
		{
			try
			{
				var contactImage = await _sqlDataSource.Connection.FindAsync<DBItemImage>(itemCode);

				if (contactImage?.Image != null && contactImage.Image.Any())
				{
					return contactImage.Image;
				}
			}
			catch (Exception) { }

			return await CheckSynergyForItem(itemCode);
		}
		
		public async Task<byte[]> LoadAccountImageAsync(Guid accountId, string accountType)
		{
			var id = $"{accountId}";

			try
			{
				var accountImage = await _sqlDataSource.Connection.FindAsync<DbAccountImage>(id);

				if (accountImage?.Image != null && accountImage.Image.Any())
				{
					return accountImage.Image;
				}
			}
			catch (Exception) { }

			return await CheckSynergyForAccountOrContact(accountId, accountType);
		}

		/// <summary>
		/// Default images are embedded resources in the assembly that defines IBaseImageDataSource.
		/// </summary>
		public byte[] DefaultPhotoImage()
		{
			var assembly = typeof(IBaseImageDataSource).GetTypeInfo().Assembly;
			var stream = assembly.GetManifestResourceStream("CyveTix.Assets.DefaultImages.default_photo.png");
			
			return CreateByteArray(stream);
		}

		/// <summary>
		/// The resource name is built from the lowercased type, so type "C" looks for
		/// account_type_c.png. The generic account picture is used when the type is empty or when
		/// that resource is missing or empty.
		/// </summary>
		public byte[] DefaultAccountImage(string accountType)
		{
			Stream stream = null;
			var assembly = typeof(IBaseImageDataSource).GetTypeInfo().Assembly;
			
			if (!string.IsNullOrEmpty(accountType))
			{
				var stringBuilder = new StringBuilder("CyveTix.Assets.DefaultImages.Accounts.account_type_");
				
				stringBuilder.Append(accountType.ToLowerInvariant());
				stringBuilder.Append(".png");

				var fileName = stringBuilder.ToString();

				stream = assembly.GetManifestResourceStream(fileName);
			}

			if (stream == null || stream.Length == 0)
			{
				stream = assembly.GetManifestResourceStream("CyveTix.Assets.DefaultImages.default_account.png");
			}

			return CreateByteArray(stream);
		}
		
		public byte[] DefaultContactImage()
		{
			var assembly = typeof(IBaseImageDataSource).GetTypeInfo().Assembly;
			var stream = assembly.GetManifestResourceStream("CyveTix.Assets.DefaultImages.default_contact.png");
			
			return CreateByteArray(stream);
		}

		public byte[] DefaultItemImage()
		{
			var assembly = typeof(IBaseImageDataSource).GetTypeInfo().Assembly;
			var stream = assembly.GetManifestResourceStream("CyveTix.Assets.DefaultImages.default_item.png");

			return CreateByteArray(stream);
		}

		/// <summary>
		/// Fire-and-forget wrapper. The downloaded bytes only reach the cache, not the caller.
		/// </summary>
		async void UpdateFromSynergy(int employeeId)
		{
			await CheckSynergyForEmployee(employeeId);
		}

		/// <summary>
		/// An empty type skips the download. CONTACT uses the contact endpoint and any other type
		/// uses the account endpoint. Empty results or exceptions return a default picture, and
		/// that picture is never cached. A failed cache write is ignored, and the downloaded bytes
		/// are still returned.
		/// </summary>
		async Task<byte[]> CheckSynergyForAccountOrContact(Guid accountId, string accountType)
		{
			byte[] image = new byte[0];
			bool notFound = false;

			try
			{
				if (!string.IsNullOrEmpty(accountType))
				{
					if (accountType.Equals("CONTACT"))
					{
						image = await _imageDataSource.GetContactImageAsync(accountId);
					}
					else
					{
						image = await _imageDataSource.GetAccountImageAsync(accountId, accountType);
					}

					if (image == null || image.Length == 0)
					{
						notFound = true;
					}
				}
				else
				{
					notFound = true;
				}
			}
			catch (Exception)
			{
				notFound = true;
			}

			if (notFound)
			{
				return "CONTACT".Equals(accountType) ? DefaultContactImage() : DefaultAccountImage(accountType);
			}

			var newImage = new DbAccountImage
			{
				AccountId = accountId.ToString(),
				Image = image,
				DownloadedDate = DateTime.Now,
			};

			try
			{
				await _sqlDataSource.Connection.InsertOrReplaceAsync(newImage);
			}
			catch (Exception)
			{
				// ignored
			}

			return image;
		}
		
		async Task<byte[]> CheckSynergyForItem(string itemCode)
		{
			byte[] image;

			try
			{
				image = await _imageDataSource.GetItemImageAsync(itemCode);

				if (image == null || image.Length == 0)
				{
					return DefaultItemImage();
				}
			}
			catch (Exception)
			{
				return DefaultItemImage();
			}

			var newItemImage = new DBItemImage
			{
				ItemCode = itemCode,
				Image = image,
				DownloadedDate = DateTime.Now,
			};

			try
			{
				await _sqlDataSource.Connection.InsertOrReplaceAsync(newItemImage);
			}
			catch (Exception)
			{
				// ignored
			}

			return image;
		}
		
		/// <summary>
		/// Same download-then-cache flow as for items, with the employee id stored as a string key.
		/// </summary>
		async Task<byte[]> CheckSynergyForEmployee(int employeeId)
		{
			byte[] image;

			try
			{
				image = await _imageDataSource.GetEmployeeImageAsync(employeeId);

				if (image == null || image.Length == 0)
				{
					return DefaultEmployeeImage();
				}
			}
			catch (Exception)
			{
				return DefaultEmployeeImage();
			}

			var newEmployeeImage = new DbEmployeeImage
			{
				EmployeeId = employeeId.ToString(),
				Image = image,
				DownloadedDate = DateTime.Now,
			};

			try
			{
				await _sqlDataSource.Connection.InsertOrReplaceAsync(newEmployeeImage);
			}
			catch (Exception)
			{
				// ignored
			}

			return image;
		}

		/// <summary>
		/// Unlike the account and item trims, any error here is ignored.
		/// </summary>
		async Task LimitGenericImages()
		{
			try
			{
				var numberOfRecords = await _sqlDataSource.Connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DbSocialImage");
				
				if (numberOfRecords > 300)
				{
					await _sqlDataSource.Connection.ExecuteAsync("DELETE FROM DbImage WHERE ImageUrl IN (SELECT ImageUrl FROM DbImage ORDER BY DownloadedDate DESC LIMIT 500 OFFSET 200)");
					await _sqlDataSource.Connection.ExecuteAsync("VACUUM");
				}
			}
			catch (Exception)
			{
				// ignored
			}
		}
		
		/// <summary>
		/// When the table holds more than 300 rows, the 200 most recently downloaded rows are kept
		/// and up to 500 of the following rows are deleted. VACUUM then shrinks the database file.
		/// With 350 rows, rows 201 to 350 are removed.
		/// </summary>
		async Task LimitAccountImages()
		{
			var numberOfRecords = await _sqlDataSource.Connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DbAccountImage");

			if (numberOfRecords > 300)
			{
				await _sqlDataSource.Connection.ExecuteAsync("DELETE FROM DbAccountImage WHERE AccountId IN (SELECT AccountId FROM DbAccountImage ORDER BY DownloadedDate DESC LIMIT 500 OFFSET 200)");
				await _sqlDataSource.Connection.ExecuteAsync("VACUUM");
			}
		}
		
		/// <summary>
		/// Same trimming rule for item images, keyed by ItemCode.
		/// </summary>
		async Task LimitItemImages()
		{
			var numberOfRecords = await _sqlDataSource.Connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DBItemImage");

			if (numberOfRecords > 300)
			{
				await _sqlDataSource.Connection.ExecuteAsync("DELETE FROM DBItemImage WHERE ItemCode IN (SELECT ItemCode FROM DBItemImage ORDER BY DownloadedDate DESC LIMIT 500 OFFSET 200)");
				await _sqlDataSource.Connection.ExecuteAsync("VACUUM");
			}
		}
	}
}
