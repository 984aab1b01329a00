/*
 * An upload failure, with an optional inner exception that keeps the underlying cause.
 */
using System;

namespace SolroZo.Common.Exceptions
{
	public class FileUploadException : Exception
	{
		public FileUploadException(string message) : base(message)
		{
		}

		public FileUploadException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
