using System;

namespace VelraVex
{
	/// <summary>
	/// Makes the target for "hardcode Name" in a description. It lives in namespace VelraVex
	/// because ClassParser does not import VelraVex.Hardcode.
	/// </summary>
	static class HardcodeHelper
	{
		/// <summary>
		/// Name is the name of a class in VelraVex.Hardcode. A class whose constructor takes
		/// (SysMethod, TargetLang) gets the description's language; one taking only (SysMethod)
		/// fixes its own language. Any other name is a settings error.
		/// </summary>
		public static SysHardcodeTarget CreateHardcodeTargetObject(string name, TargetLang lng, SysMember own)
		{
			foreach (Type t in typeof(HardcodeHelper).Assembly.GetTypes())
			{
				if (t.Namespace != "VelraVex.Hardcode" || t.Name != name || t.IsAbstract || !typeof(SysHardcodeTarget).IsAssignableFrom(t))
					continue;
				var ctor = t.GetConstructor(new Type[] { typeof(SysMethod), typeof(TargetLang) });
				if (ctor != null)
					return (SysHardcodeTarget)ctor.Invoke(new object[] { own as SysMethod, lng });
				ctor = t.GetConstructor(new Type[] { typeof(SysMethod) });
				if (ctor != null)
					return (SysHardcodeTarget)ctor.Invoke(new object[] { own as SysMethod });
			}
			// No token position is known here, so the error is shown with the file's first line.
			throw new ClassParser.ParseException(String.Format("Unknown hardcode '{0}'", name), 0);
		}
	}
}
