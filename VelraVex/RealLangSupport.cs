using System;
using System.Collections.Generic;
using VelraVex;

namespace VelraVex {

	/// <summary>
	/// The naming rules of the generated code. A name that is reserved in the target gets a
	/// trailing '_'; Main becomes main where the generated start code calls main; PHP parameters
	/// and locals carry '$'. C# output keeps every name.
	/// </summary>
	public class RealLangSupport : TargetLangSupport {

		static readonly HashSet<string> m_Java = new HashSet<string> {
			"abstract", "assert", "boolean", "break", "byte", "case", "catch", "char", "class", "const",
			"continue", "default", "do", "double", "else", "enum", "extends", "final", "finally", "float",
			"for", "goto", "if", "implements", "import", "instanceof", "int", "interface", "long", "native",
			"new", "package", "private", "protected", "public", "return", "short", "static", "strictfp", "super",
			"switch", "synchronized", "this", "throw", "throws", "transient", "try", "void", "volatile", "while",
			"true", "false", "null", "_"
		};

		static readonly HashSet<string> m_Python = new HashSet<string> {
			"False", "None", "True", "and", "as", "assert", "async", "await", "break", "class",
			"continue", "def", "del", "elif", "else", "except", "finally", "for", "from", "global",
			"if", "import", "in", "is", "lambda", "nonlocal", "not", "or", "pass", "raise",
			"return", "try", "while", "with", "yield"
		};

		/// <summary>
		/// Names the generated Python calls inside functions (builtins, imported modules, self); a
		/// parameter or local of the same name would hide them.
		/// </summary>
		static readonly HashSet<string> m_PythonLocal = new HashSet<string> {
			"self", "list", "str", "len", "range", "print", "super", "isinstance", "ord", "chr",
			"any", "bytearray", "io", "math", "threading", "max", "abs", "int", "float", "round", "iter", "dict"
		};

		/// <summary>
		/// PHP reserved words and reserved class names; PHP compares them without case.
		/// </summary>
		static readonly HashSet<string> m_PHP = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"__halt_compiler", "abstract", "and", "array", "as", "break", "callable", "case", "catch", "class",
			"clone", "const", "continue", "declare", "default", "die", "do", "echo", "else", "elseif",
			"empty", "enddeclare", "endfor", "endforeach", "endif", "endswitch", "endwhile", "eval", "exit", "extends",
			"final", "finally", "fn", "for", "foreach", "function", "global", "goto", "if", "implements",
			"include", "include_once", "instanceof", "insteadof", "interface", "isset", "list", "match", "namespace", "new",
			"or", "print", "private", "protected", "public", "readonly", "require", "require_once", "return", "static",
			"switch", "throw", "trait", "try", "unset", "use", "var", "while", "xor", "yield",
			"bool", "false", "float", "int", "iterable", "mixed", "never", "null", "object", "parent",
			"self", "string", "true", "void"
		};

		/// <summary>
		/// JavaScript reserved words, with those of strict mode (class bodies are strict code).
		/// </summary>
		static readonly HashSet<string> m_JS = new HashSet<string> {
			"break", "case", "catch", "class", "const", "continue", "debugger", "default", "delete", "do",
			"else", "enum", "export", "extends", "false", "finally", "for", "function", "if", "import",
			"in", "instanceof", "new", "null", "return", "super", "switch", "this", "throw", "true",
			"try", "typeof", "var", "void", "while", "with", "yield", "let", "static", "implements",
			"interface", "package", "private", "protected", "public", "await", "arguments", "eval"
		};

		static readonly HashSet<string> m_Rust = new HashSet<string> {
			"as", "async", "await", "break", "const", "continue", "crate", "dyn", "else", "enum",
			"extern", "false", "fn", "for", "if", "impl", "in", "let", "loop", "match",
			"mod", "move", "mut", "pub", "ref", "return", "self", "Self", "static", "struct",
			"super", "trait", "true", "type", "unsafe", "use", "where", "while", "abstract", "become",
			"box", "do", "final", "macro", "override", "priv", "typeof", "unsized", "virtual", "yield",
			"try", "_"
		};

		public bool IsTargetKeyword(string name, TargetLang lang) {
			if(name == null) return false;
			switch(lang) {
				case TargetLang.Java: return m_Java.Contains(name);
				case TargetLang.Python: return m_Python.Contains(name);
				case TargetLang.PHP: return m_PHP.Contains(name);
				case TargetLang.JS: return m_JS.Contains(name);
				case TargetLang.Rust: return m_Rust.Contains(name);
			}
			return false;
		}

		/// <summary>
		/// Only Java has a list of its system class names.
		/// </summary>
		public bool IsTargetClassname(string name, TargetLang lang) {
			return lang == TargetLang.Java && SystemHelper.JavaStdNames.Contains(name);
		}

		string _correct(string name, TargetLang lang) {
			return IsTargetKeyword(name, lang) ? name + "_" : name;
		}

		/// <summary>
		/// One segment of a namespace: a folder, a Java package part, a Rust module.
		/// </summary>
		public string CorrectNamespace(string name, TargetLang lang) {
			return _correct(name, lang);
		}

		public string CorrectType(string name, TargetLang lang) {
			// Rust also names the type's module and file by the lower-cased name.
			if(lang == TargetLang.Rust && name != null && IsTargetKeyword(name.ToLower(), lang)) return name + "_";
			return _correct(name, lang);
		}

		/// <summary>
		/// The name keeps its length unless it is changed for the target.
		/// </summary>
		public string CorrectEnumitem(string name, TargetLang lang) {
			return _correct(name, lang);
		}

		public string CorrectField(string name, IStructNode own) {
			return _correct(name, own.Lang);
		}

		public string CorrectProperty(string name, IStructNode own) {
			return _correct(name, own.Lang);
		}

		public string CorrectMethod(string name, IStructNode own) {
			var lang = own.Lang;
			// The generated start code calls main in Java, Python, JS and Rust, and Main in PHP.
			if(name == "Main" && (lang == TargetLang.Java || lang == TargetLang.Python || lang == TargetLang.JS || lang == TargetLang.Rust))
				return "main";
			return _correct(name, lang);
		}

		public string CorrectMethodParam(string name, IStructNode own) {
			return CorrectLocalVar(name, own);
		}

		public string CorrectLocalVar(string name, IStructNode own) {
			var lang = own.Lang;
			// PHP variables are written with their '$'; no word is reserved after it.
			if(lang == TargetLang.PHP) return "$" + name;
			if(lang == TargetLang.Python && m_PythonLocal.Contains(name)) return name + "_";
			return _correct(name, lang);
		}
	}
}
