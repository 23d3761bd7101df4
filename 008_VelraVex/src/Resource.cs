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
	}
}
