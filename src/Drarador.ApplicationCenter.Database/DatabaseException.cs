using System;
using System.Runtime.Serialization;

namespace Drarador.ApplicationCenter.Database
{
	/// <summary>
	/// 数据库异常
	/// </summary>
	public class DatabaseException : DraradorException
	{
		/// <summary>
		/// 创建异常的新实例
		/// </summary>
		public DatabaseException()
        {
        }

		/// <summary>
		/// 创建异常的新实例
		/// </summary>
		public DatabaseException(string message) : base(message)
        {
        }

		/// <summary>
		/// 创建异常的新实例
		/// </summary>
		public DatabaseException(string message, Exception inner) : base(message, inner)
        {
        }
		
		///   <summary>
		///   Initializes a new instance of the <see cref="DatabaseException" /> class with serialized data.
		///   </summary>
		///   <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
		///   <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
		///   <exception cref="T:System.ArgumentNullException">
		///       The <paramref name="info" /> parameter is null. </exception>
		///   <exception cref="T:System.Runtime.Serialization.SerializationException">
		///       The class name is null or <see cref="P:System.Exception.HResult" /> is zero (0). </exception>
		protected DatabaseException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
