using System;

namespace Calvetro.FieldService.DataModels
{
    /// <summary>
    /// A repository result.
    /// </summary>
    /// <typeparam name="T">Type of data.</typeparam>
    public class RepositoryResult<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Calvetro.FieldService.DataModels.RepositoryResult`1"/> class.
        /// </summary>
        public RepositoryResult()
        {
        }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public RepositoryResultStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public RepositoryResultType Type { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public T Data { get; set; }

		/// <summary>
		/// Identifier of this result; nothing here sets it, so it stays Guid.Empty unless assigned.
		/// </summary>
		public Guid ID { get; set; }
	}
}
