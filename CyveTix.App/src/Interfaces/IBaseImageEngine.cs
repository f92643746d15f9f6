/*
 * Engine that loads an employee's image as bytes, needs Initialize before use, and can be cleared.
 */
using System.Threading.Tasks;

namespace CyveTix.App.Interfaces
{
	public interface IBaseImageEngine
	{
		Task<byte[]> LoadEmployeeImageAsync(int employeeId);

		Task Initialize();

		void Clear();
	}
}
