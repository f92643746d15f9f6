/*
 * Image engine that returns cached bytes right away through the TryGet methods, or loads them by
 * URL and reports through a callback.
 */
using System;
using System.Threading.Tasks;

namespace CyveTix.App.Interfaces
{
	public interface ICoreImageEngine
	{
		Task Initialize();

		void Clear();

		byte[] DefaultEmployeeImage();

		byte[] TryGetEmployeeImage(int employeeId);

		byte[] TryGetImage(string url);

		/// <summary>
		/// The small and normal load methods each have an overload with an int identifier, which is
		/// passed back to the callback so that one handler can tell which request a result belongs
		/// to.
		/// </summary>
		void LoadSmallImage(string url, Action<byte[], bool> imageLoaded);

		void LoadSmallImage(string url, int identifier, Action<byte[], int, bool> imageLoaded);

		void LoadImage(string url, Action<byte[], bool> imageLoaded);

		void LoadImage(string url, int identifier, Action<byte[], int, bool> imageLoaded);
	}
}
