/*
 * Holds one error's message, class name and line; ToString shows the class and message.
 */
namespace VelraVex
{
	/// <summary>Error of module</summary>
	public class SettingsError
	{
		public string Message;
		public string ClassName;
		public string Line;
		
		public override string ToString()
		{
			return string.Format("{0}: {1}", ClassName, Message);
		}
	}
}
