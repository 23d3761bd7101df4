using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex {
	/// <summary>
	///  Для всех узлов произвольной структуры
	/// </summary>
	public class StructNode : IStructNode  {
		/// <summary>
		/// Родитель
		/// </summary>
		IStructNode m_Parent;
		/// <summary>
		/// Родитель
		/// </summary>
		public IStructNode Parent {
			get { return m_Parent;}
			set { m_Parent = value;}
		}
		/// <summary>
		/// Тип, которому принадлежит
		/// </summary>
		/// <returns></returns>
		public UType OwnerType {
			get {
				for(IStructNode o = this; o!=null; o = o.Parent) if(o is UType) return o as UType;
				return null;
			}
		}
		/// <summary>
		/// Корневой тип
		/// </summary>
		/// <returns></returns>
		public UType RootType {
			get {
				UType rt = null;
				// Keeps overwriting, so the outermost UType wins, whereas OwnerType returns the
				// innermost one.
				for(IStructNode o = this; o!=null; o = o.Parent) if(o is UType) rt = o as UType;
				return rt;
			}
		}
		/// <summary>
		/// Решение
		/// </summary>
		/// <returns></returns>
		public Solution Sol {
			get {
				for(IStructNode s = this; s!=null; s = s.Parent) if(s is Solution) return s as Solution;
				return null;
			}
		}
		/// <summary>
		/// Языковый флаг.
		/// Указывает язык, на котором будет генерироваться текст кода или самый первый Условный блок,
		/// внутри которого находится данный нетерминал
		/// </summary>
		TargetLang m_Lang = 0;
		public TargetLang Lang {
			get  {
				//Информация о компиляции наследуется по дереву и передается всем дочерним элементам только если это не переопределено явно .
				//Компиляция может меняться у одних дочерних элементов но оставаться неизменной у других, которым она передается через общего родителя
				//Если свойство не определено явно- значит его брали из родителя и оно равно какому- то конкретному языку
				//Поэтому если оно равно 0 - значит еще не брали из родителя и только тогда берем
				if(m_Lang ==(TargetLang)0 && Parent != null) m_Lang = Parent.Lang;
				return m_Lang;
			}
			set {  m_Lang = value;}
		}
		public object Tag;
		
		#region Генерация и связность нетерминалов 		
		/// <summary>
		/// Генератор кода(вызывается, только если объект не является условным или альтернативным)
		/// </summary>
		/// <param name="res"></param>
		/// <param name="pars"></param>
		public virtual void Generate(StringBuilder res, GenParams pars ) {}
		#endregion
		
		public  StructNode( StructNode parent) {
			Parent = parent; 
		}
		
		/// <summary>
		/// Получить детей
		/// </summary>
		/// <returns></returns>
		public virtual List<StructNode> GetChildren() { return null; }
		
		MFilePos m_Loc;
		
		public virtual MFilePos Loc {
			get {
				return m_Loc;
			}
			set {
				m_Loc = value;
			}
		}
		
		#region Ошибки и предупреждения
		/// <summary>
		/// Добавить ошибку
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="tok"></param>
		public void AddError(string msg, IFilePosition tok){
			//Сначала проверяем объект, сообщивший об ошибке, - если он относится к локальному просмотру, то просто игнорируем сообщение
			for(IStructNode o = this; o!=null; o = o.Parent) if(o.GetType() == typeof( StructNode)) return;
			
			Error e = new Error(this,  msg,null, 0 ); 
			if(tok!=null) e.Loc = new MFilePos(tok);
			else e.Loc = Loc; 
			bool addError = true;
			//Учитываем влияние этого Нетерминала на предшествующие Нетерминалы
			for(IStructNode o = this; o!=null; o = o.Parent) {
				// When neither the token nor this node has a position, the nearest ancestor that
				// has one supplies it.
				if(e.Loc == null && ((StructNode)o).Loc != null) e.Loc = ((StructNode)o).Loc;
				// Every node from this one up to and including the first PType gets its count
				// raised; nodes above that PType are left unchanged.
				if(addError) ((StructNode)o).ErrorsCount++;
				if(o is PType) addError = false;
				if(o is Solution) {
					Solution s = (Solution)o;
					// Walks back over at most the 30 newest errors; a message with the same text,
					// file and character span is dropped, so older duplicates can still be added
					// again.
					if(s.Errors.Count > 0) for(int i=0, ie = s.Errors.Count-1; ie>=0 && i<30; i++, ie--) {
						Error oe = s.Errors[ie];
						if(oe.Message == e.Message && oe.Loc!=null && e.Loc!= null && e.Loc.BeginChar == oe.Loc.BeginChar && e.Loc.EndChar == oe.Loc.EndChar && e.Loc.File == oe.Loc.File) return;
					}
					s.Errors.Add(e );
					return;
				}
			}
		}
		/// <summary>
		/// Добавить ошибку
		/// </summary>
		/// <param name="msg"></param>
		public virtual void AddError(string msg){AddError( msg, (IFilePosition) null ); }
		/// <summary>
		/// Удалить последнюю ошибку
		/// </summary>
		/// <param name="startMsg"></param>
		public void RemoveError(string startMsg) {
			// Sol is null when no Solution is above this node, and this line then throws.
			Solution s = this.Sol;
			// Only the newest error is removed, and only when its text starts with startMsg; the
			// counters are then lowered along the same path that AddError raised, ending at the
			// first PType.
			if(s.Errors.Count > 0 && s.Errors[s.Errors.Count-1].Message.StartsWith(startMsg)) {
				s.Errors.RemoveAt(s.Errors.Count-1);
				for(IStructNode o = this; o!=null; o = o.Parent) {
					((StructNode)o).ErrorsCount--;
					if(o is PType) return;
				}
			}
		}
		
		public int ErrorsCount = 0;
		
		/// <summary>
		/// Добавить предупреждение
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="tok"></param>
		public void AddWarning(string msg, IFilePosition tok){
			//Сначала проверяем объект, сообщивший об ошибке, - если он относится к локальному просмотру, то просто игнорируем сообщение
			for(IStructNode o = this; o!=null; o = o.Parent) if(o.GetType() == typeof( StructNode)) return;
			Error e = new Error(this,  msg,null, 0 ); 
			e.Warning = true; 
			if(tok!=null) e.Loc = new MFilePos(tok);
			else e.Loc = Loc;
			//Учитываем влияние этого Нетерминала на предшествующие Нетерминалы
			for(IStructNode o = this; o!=null; o = o.Parent) {
				if(e.Loc == null && ((StructNode)o).Loc != null) e.Loc = ((StructNode)o).Loc;
				if(o is Solution) {((Solution)o).Warnings.Add(e );return; }
			}
		}
		/// <summary>
		/// Добавить предупреждение
		/// </summary>
		/// <param name="msg"></param>
		public virtual void AddWarning(string msg){ AddWarning(msg, (IFilePosition)null); }
		#endregion
		
		/// <summary>
		/// Получить псевдослучайное значение
		/// </summary>
		/// <returns></returns>
		public virtual int GetRandVal() {
			// Starts from the parent, so a Solution asking for itself falls back to 0 unless it
			// overrides this method.
			for(IStructNode s = Parent; s != null; s = s.Parent) if(s is Solution) return (s as Solution).GetRandVal();
			return 0;
		}
		
		#region Идентификаторы
		/// <summary>
		/// Получение пространств имен из своего файла
		/// </summary>
		public List<String> Usings {
			get {
				//Если файл не содержит информации об импортах - идет по дереву вверх для поиска файла Нетерминала
				for(IStructNode s = this; s != null; s = s.Parent) {
					MFilePos loc = ((StructNode)s).Loc;
					if(loc != null && loc.File !=null && loc.File.Usings.Count > 0) return loc.File.Usings;
				}
				return null;
			}
		}
		/// <summary>
		/// Получение пространств имен из своего файла
		/// </summary>
		public Dictionary<String, String> Aliases {
			get {
				//Если файл не содержит информации об импортах - идет по дереву вверх для поиска файла Нетерминала
				for(IStructNode s = this; s != null; s = s.Parent) {
					MFilePos loc = ((StructNode)s).Loc;
					if(loc != null && loc.File !=null && loc.File.Aliases.Count > 0) return loc.File.Aliases;
				}
				return null;
			}
		}
		#endregion
	}
}
