using Drarador.Message;

namespace Drarador.ApplicationCenter.GUI
{
	/// <summary>
	/// 中心运行库变更消息。
	/// </summary>
	public sealed class CenterRuntimeLibrariesChangedMessage : Drarador.Message.Message
	{
		/// <summary>
		/// 初始化类<see cref="CenterRuntimeLibrariesChangedMessage"/>的新实例。
		/// </summary>
		public CenterRuntimeLibrariesChangedMessage()
		{
		}
	}
}
