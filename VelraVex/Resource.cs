using System;
using System.IO;

namespace VelraVex {
	/// <summary>
	/// Ресурсы
	/// </summary>
	public class Resource : StructNode {
		/// <summary>
		/// The owner becomes Parent, so language, errors and imports come from the tree.
		/// </summary>
		public Resource( StructNode own) : base(own){}
		
		#region Переопределенные методы Object
		/// <summary>
		/// Переопределенный метод для вывода имени файла
		/// </summary>
		/// <returns></returns>
		public override string ToString() { return Path.GetFileName(FileName); }
		#endregion
		
		/// <summary>
		/// Псевдоним
		/// </summary>
		public string Alias;
		
		/// <summary>
		/// Имя файла
		/// </summary>
		public string FileName;
		
		/// <summary>
		/// The manifest name the source project gives the file: its root namespace (the project's name by default) and its path under the project, dotted.
		/// </summary>
		public string ManifestName {
			get { Project p = Loc.File.Project;
				return (p.RootNamespace ?? Path.GetFileNameWithoutExtension(p.FullPath)) + "." + Path.GetRelativePath(Path.GetDirectoryName(p.FullPath), FileName).Replace(Path.DirectorySeparatorChar, '.'); }
		}
	}
}
