/*
 * Renders parsed documentation comments in each target language's comment syntax, and holds
 * per-file data for the rest of the generator. DocumentationComment.Generate is the entry point.
 * It skips members whose documented owner type has no summary, then picks a writer by pars.Lang.
 * Each writer appends to the shared StringBuilder and breaks lines through pars.OutNewline. For
 * methods, the C#, Rust and Python writers match each documented parameter to the method's
 * parameters and emit the target-language name. ProjectFile carries a file's path, text, usings
 * and aliases, and MergeUsings gives two files the same union of them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VelraVex
{
/// <summary>
/// Settable IFilePosition used to copy another position's file reference and character range.
/// </summary>
public class MFilePos : IFilePosition {
  public ProjectFile File {get; set;}
  public int BeginChar {get; set;}
  public int EndChar {get; set;}
  public MFilePos() {}
  public MFilePos(IFilePosition t) {
    // A null source leaves the defaults: File null and both offsets 0.
    if(t == null) { return; }
    this.File = t.File;
    this.BeginChar = t.BeginChar;
    this.EndChar = t.EndChar;
  }
} // MFilePos
} // VelraVex

namespace VelraVex
{
public partial class DocumentationComment {
  public DocumentationCommentType Typ;
  public string Text;
  public string Param;
  public override string ToString() {
    // Null Param or Text prints as empty, so a summary "Adds" renders as "Summary  Adds" with two
    // spaces.
    return string.Format("{0} {1} {2}", Typ, Param??"", Text??"");
  }
  public static void Generate(List<DocumentationComment> cmts, StringBuilder res, GenParams pars, StructNode cur) {
    // The reaseon IMember classes are checked for having documentation here than inside
    // _generateCSharp etc, is that this way the owner can be checked either. Rust's generated
    // holder of a class's static members (RustGlobalName set) has no comments and is not checked.
    if(cur is IMember && cur.OwnerType is IHasDocumentation && (cur.OwnerType as IHasDocumentation).SummaryComment == null
      && !(cur.OwnerType is UserType && (cur.OwnerType as UserType).RustGlobalName != null)) {
      // Returning here writes nothing for the member, whatever comments it has itself.
      return;
    }
    // JS shares the Java comment style. PHP and Rust get their own generators, and a
    // language not listed here gets no comments at all.
    if(pars.Lang == TargetLang.Java || pars.Lang == TargetLang.JS) {
      _generateJava(cmts, res, pars, cur);
      return;
    }
    if(pars.Lang == TargetLang.Python) {
      _generatePython(cmts, res, pars, cur);
      return;
    }
    if(pars.Lang == TargetLang.PHP) {
      _generatePHP(cmts, res, pars, cur);
      return;
    }
    if(pars.Lang == TargetLang.Rust) {
      _generateRust(cmts, res, pars, cur);
      return;
    }
    if(pars.Lang == TargetLang.CSharp) {
      _generateCSharp(cmts, res, pars, cur);
    }
  } // Generate
  /// <summary>
  /// Writes nothing for a null type; otherwise delegates to the type's own Generate with the same
  /// parameters.
  /// </summary>
  static void _outPhpType(ValType ty, StringBuilder res, GenParams pars) {
    if(ty == null) { return; }
    ty.Generate(res, pars);
  } // _outPhpType
  static void _generatePython(List<DocumentationComment> cmts, StringBuilder res, GenParams pars, StructNode cur) {
    if(cmts == null || cmts.Count == 0) { return; }
    // When the first entry is a plain comment, every entry becomes a '#' line, whatever its kind,
    // and no docstring is written.
    if(cmts[0].Typ == DocumentationCommentType.PureComment) {
      foreach(DocumentationComment a in cmts) {
        pars.OutNewline(res);
        res.AppendFormat("# {0}", a.Text);
      }
      return;
    }
// Set once a second entry is written, so a multi-entry docstring closes on its own line; a lone
// summary "Adds" closes inline as """ Adds """.
bool needNewLineAtEnd = false;
    {
    bool before_written = false;
    {
    for(int i = 0; i < cmts.Count; i++) {
      pars.OutNewline(res);
      if(i==0) { res.Append("\"\"\" "); }
      else { needNewLineAtEnd = true; }
      if(cmts[i].Typ == DocumentationCommentType.Param) {
        // The Args: header is written once, on its own line, before the first parameter, whichever
        // entry that is.
        if(!before_written) {
          // this is the first param, write 'Args:'
          before_written = true;
          pars.OutNewline(res);
          res.Append("Args:");
          pars.OutNewline(res);
        } // if !before_written
        string argName = null;
        ValType argType = null;
// Only for methods: the first parameter whose source Name equals the comment's name supplies the
// emitted target name and its type; with no match the comment's name is printed without a type.
if(cur is UMemberMethod) {
        for(int j = 0; j < (cur as UMemberMethod).ParamsCount; j++) {
          var par = (cur as UMemberMethod).GetParam(j);
          if(par is INameable && cmts[i].Param == (par as INameable).Name) {
            argName = (par as ITargetNameable).TargetName;
            argType = par.ValTyp;
            break;
          }
        } // for j
} // is UMemberMethod
        res.AppendFormat("    {0}", argName ?? cmts[i].Param);
        if(argType != null) {
          res.Append("(");
          Global.Linker.GeneratePyDoc(argType, res, pars, true);
          res.Append(")");
        } // if argType
        res.Append(": ");
      } // if is Param
      // Tabs become four spaces and CRLF becomes LF before trimming, so the split on '\n' below
      // leaves no CR from CRLF endings.
      string ss = (cmts[i].Text ?? "").Replace("\t", "    ").Replace("\r\n", "\n").Trim();
      // Empty text writes no description: a parameter line ends at ': ' and a return entry writes
      // no Returns: section.
      if(!string.IsNullOrEmpty(ss)) {
        if(cmts[i].Typ == DocumentationCommentType.Return) {
          pars.OutNewline(res);
          res.Append("Returns:");
          pars.OutNewline(res);
          res.Append("    ");
          // The return type is printed only when the current node is a member with a known value
          // type.
          if(cur is IMember && (cur as IMember).ValTyp != null) {
            Global.Linker.GeneratePyDoc((cur as IMember).ValTyp, res, pars, true);
            res.Append(": ");
          } // if return type != null
        } // if ret
	string[] ss2 = ss.Split('\n');
        for(int k = 0; k < ss2.Length; k++) {
          if(k > 0) { pars.OutNewline(res); }
          res.Append(ss2[k]);
        } // for k
      } // if !ss2 empty
    } // for i
    if(needNewLineAtEnd) {
      pars.OutNewline(res);
    }
    else {
      res.Append(" ");
    }
    res.Append("\"\"\"");
    } // before_written
    }
  } // _generatePython
  /// <summary>
  /// Emits XML doc lines. A summary puts its opening and closing tags on their own lines, while
  /// returns and param wrap the text inline. For example, summary "A\nB" gives /// &lt;summary&gt;,
  /// /// A, /// B, /// &lt;/summary&gt;.
  /// </summary>
  static void _generateCSharp(List<DocumentationComment> cmts, StringBuilder res, GenParams pars, StructNode cur) {
    if(cmts == null || cmts.Count == 0) { return; }
    var cu = cur as UMemberMethod;
    foreach(DocumentationComment dc in cmts) {
      // Entries with null or empty text are dropped, tags included.
      if(string.IsNullOrEmpty(dc.Text)) { continue; }
      string endt = null;
      if(dc.Typ == DocumentationCommentType.Summary) {
        pars.OutNewline(res);
        res.Append("/// <summary>");
        endt = "summary";
        pars.OutNewline(res);
        res.Append("/// ");
      }
      else if(dc.Typ == DocumentationCommentType.Return) {
        pars.OutNewline(res);
        res.Append("/// <returns>");
        endt = "returns";
      }
      else if(dc.Typ == DocumentationCommentType.Param && cu != null) {
        string param = dc.Param;
        if(cu != null) {
          for(int i = 0; i < cu.ParamsCount; i++) {
            var p = cu.GetParam(i);
            if(p is INameable && param == (p as INameable).Name) {
              // The target name wins when set; a comment name matching no parameter is emitted
              // unchanged.
              param = (p as ITargetNameable).TargetName ?? (p as INameable).Name;
              break;
            } // if p == ...
          } // for i
        } // if cmemmet
        pars.OutNewline(res);
        res.AppendFormat("/// <param name=\"{0}\">", param);
        endt = "param";
      }
      else if(dc.Typ == DocumentationCommentType.PureComment) {
        pars.OutNewline(res);
        // Plain comments are one '//' line written verbatim, so embedded newlines are not
        // re-prefixed.
        res.AppendFormat("// {0}", dc.Text); continue;
      }
      else { continue; }
      // Each newline starts a new '///' line, and tabs and CRs become spaces.
      foreach(char t in dc.Text) {
        if(t == '\n') {
          pars.OutNewline(res);
          res.Append("/// ");
        }
        else if(t=='\t' || t=='\r') { res.Append(" "); }
        else { res.Append(t); }
      } // for i
      // Only the summary's closing tag gets its own line; returns and param close on the text's
      // last line.
      if(endt == "summary") {
        pars.OutNewline(res);
        res.Append("/// ");
      }
      res.AppendFormat("</{0}>", endt);
    } // for dc : comment
  } // _generateCSharp
  /// <summary>
  /// Unlike the C# writer, every entry is emitted, even with empty text, and each starts a '///'
  /// line. Returns and parameters get a prefix, so param x with text "val" gives ///  * `x` : val.
  /// Other kinds print their text alone.
  /// </summary>
  static void _generateRust(List<DocumentationComment> cmts, StringBuilder res, GenParams pars, StructNode cur) {
    if(cmts == null || cmts.Count == 0) { return; }
    var cu = cur as UMemberMethod;
    foreach(DocumentationComment dc in cmts) {
      pars.OutNewline(res);
      res.AppendFormat("/// ", dc.Text);
      if(dc.Typ == DocumentationCommentType.Return) { res.Append(" * return : "); }
      else if(dc.Typ == DocumentationCommentType.Param) {
        string param = dc.Param;
        if(cu != null) {
          for(int i = 0; i < cu.ParamsCount; i++) {
            var p = cu.GetParam(i);
            if(p is INameable && param == (p as INameable).Name) {
              param = (p as ITargetNameable).TargetName ?? (p as INameable).Name;
              break;
            } // if p == ...
          } // for i
        } // if cmemmet
        res.AppendFormat(" * `{0}` : ", param);
      }
      // Null text counts as empty; newlines continue on a new '///' line.
      foreach(char t in dc.Text ?? "") {
        if(t == '\n') {
          pars.OutNewline(res);
          res.Append("/// ");
        }
        else if(t=='\t' || t=='\r') { res.Append(" "); }
        else { res.Append(t); }
      } // for i
    } // for dc : comment
  } // _generateRust
} // DocumentationComment
} // VelraVex

namespace VelraVex
{
public class ProjectFile {
  public string FullPath;
  public string FileText;
  public MFileType Typ;
  public Project Project;
  public List<string> Usings = new List<string>();
  public Dictionary<string, string> Aliases = new Dictionary<string, string>();
  public bool AsLink;
  public override string ToString() {
    return string.Format("{0}: {1}", Typ, Path.GetFileName(FullPath));
  }
  /// <summary>
  /// Afterwards both files hold equal but separate contents. Usings are this file's entries in
  /// order, then p2's new ones. Aliases are the union, and this file's value wins on a key
  /// conflict.
  /// </summary>
  public void MergeUsings(ProjectFile p2) {
    // Merging with itself must stop here: clearing p2's list would also empty this list before it
    // is copied back.
    if(this == p2) { return; }
    foreach(string s2 in p2.Usings) {
      if(!Usings.Contains(s2)) { Usings.Add(s2); }
    }
    p2.Usings.Clear();
    p2.Usings.AddRange(Usings);
    foreach(KeyValuePair<string, string> pair in p2.Aliases) {
      if(!Aliases.ContainsKey(pair.Key)) { Aliases.Add(pair.Key, pair.Value); }
    }
    p2.Aliases.Clear();
    foreach(var pair in Aliases) {
      p2.Aliases.Add(pair.Key, pair.Value);
    }
  } // MergeUsings
  /// <summary>
  /// Prefers FileText. Otherwise it reads the file on every call without storing the result, and
  /// returns null for a null path or a missing file.
  /// </summary>
  public string GetText() {
    if(FileText != null) { return FileText; }
    if(!File.Exists(FullPath ?? "")) { return null; }
    string s = File.ReadAllText(FullPath);
    // Only CRLF pairs become LF; a lone CR is kept.
    if(s != null) { s = s.Replace("\r\n", "\n"); }
    return s;
  } // GetText
} // ProjectFile
} // VelraVex

namespace VelraVex
{
/// <summary>
/// たとえば、「<c>Summary</c>」コメントは <c>/// &lt;summary></c> のこと。
/// </summary>
public enum DocumentationCommentType {
  Undefined = 0, Summary = 1, Param = 2, Return = 3, Mark = 4,
  Brief = 5, PureComment = 6, Default = 7
}

/// <summary>
/// <c>nameable</c>を含むオブジェクトならこのインターフェースを実装しなければならない。
/// </summary>
public interface ICanHasNameables {
  /// <summary>
  /// 中のすべてのオブジェクトから、その言語で使う名前を割り当てる。
  /// </summary>
  void SetTargetNames();
  /// <summary>
  /// JavaScript名から、オブジェクトを探す。
  /// 見つからない場合、<c>null</c>を返す。
  /// </summary>
  ITargetNameable FindByTargetName(string javaName);
} // ICanHasNameables
/// <summary>
/// 変数を含む。たとえば、
/// classとかmethodだとメソッドの引数やそのなかの変数やクラスの
/// フィールドを含むが、namespaceとかinterfaceは変数を含まない。
/// </summary>
public interface ICanHasVariables {
  IVariable FindVar(string name);
} // ICanHasVariables

/// <summary>
/// 例外を発生することを表す。
/// </summary>
public interface ICanThrowExceptions {
  /// <summary>
  /// Returns nothing, so results pass through the two lists the caller supplies.
  /// </summary>
  void GetExceptions(
    List<IType> ex, List<IMemberMethod> mem);
} // ICanThrowExceptions

/// <summary>
/// ファイルの位置を表す。
/// </summary>
public interface IFilePosition {
  int BeginChar { get; }
  int EndChar { get; }
  /// <summary>
  /// フリーのファイルだと、<c>null</c>を返してよい。
  /// </summary>
  /// <value>ファイル</c></value>
  ProjectFile File { get; }
} // IFilePosition

/// <summary>
/// ドキュメンテーションコメントを持つことを表す。
/// </summary>
public interface IHasDocumentation {
  /// <summary>
  /// ドキュメンテーションコメント一覧
  /// </summary>
  /// <value>ドキュメンテーションコメント</c></value>
  List<DocumentationComment> DocComments { get; }
  /// <summary>
  /// ドキュメンテーションコメントの「Summary」の部分
  /// </summary>
  /// <value>「Summary」の部分</c></value>
  string SummaryComment { get; }
  /// <summary>
  /// なにかの印のコメントか
  /// </summary>
  /// <value>なにかの印のコメントか</c></value>
  bool MarkComment { get; }
} // IHasDocumentation

/// <summary>
/// パースエラーチェックなどを実装することを表す。
/// </summary>
public interface IParsingFirstStep {
  /// <summary>
  /// 二回目パースの前に実行する
  /// </summary>
  void DoBeforeBeforeSecondStep();
  /// <summary>
  /// 二回目の前に実行する
  /// </summary>
  void DoBeforeSecondStep();
  /// <summary>
  /// 二回目の実行
  /// </summary>
  void DoSecondStep();
  /// <summary>
  /// 二回目の後処理
  /// </summary>
  void DoAfterSecondStep();
  /// <summary>
  /// Classを作り終わった直後なのでこの名前を再設定できる
  /// </summary>
  void SetTargetNames();
} // IParsingFirstStep

// ファイルの種類を表す。
public enum MFileType {
  Undefined = 0, Code = 1, Resx = 2, Data = 3, DocHtml = 4,
  DocImage = 5, Other = 6
} // MFileType

// VelraVexのプロジェクトの種類を表す。
public enum MProjectType {
  Undefined = 0, Lib = 1, Exe = 2, System = 3
} // MProjectType

/// <summary>
/// Each modifier is its own bit, so sets combine with bitwise OR: Public|Static is 9, and adding
/// Readonly gives 8201.
/// </summary>
public enum MemberModifier {
  No=0, Public=1, Protected=2, Private=4, Static=8, Ref=16,
  Out=32, Partial=64, Virtual=128, Override=256, Abstract=512,
  Async=1024, Sealed=2048, Const=4096, Readonly=8192,
  Internal=16384, New=32768, Implicit=65536, Extern=131072,
  Unsafe=262144, Unittest=524288, UnittestBefore=1048576,
  UnittestAfter=2097152, Volatile=4194304
} // MemberModifier

/// <summary>
/// Gathers a parsed user type's contracts (naming, generic parameters, parse steps, generation,
/// documentation) with type-level flags and merging.
/// </summary>
public interface PType : UType, IType, ICanHasGenericParams, IStructNode, ITargetNameable, IParsingFirstStep, IGenerable, IHasDocumentation {
  bool IsResource { get; }
  bool IsProgramMain { get; }
  bool IsPartial { get; }
  bool IsUnitTest { get; }
  bool IsPublic { get; }
  /// <summary>
  /// これと other を一つにまとめる。
  /// </summary>
  /// <param name="other">まとめたい PType</param>
  bool MergeWith(PType other);
  /// <summary>
  /// 出力に使う importを含む場合、
  /// <c>System.IO;</c>(end with nextline)をoutの最初出力とし、
  /// <c>True</c>をreturnする。それ以外は<c>false</c>を返す。
  /// 
  /// </summary>
  bool OutImport(StringBuilder res, GenParams pars);
  /// 使ったユーザタイプ一覧
  /// UserTypeのことを使うとき、それをscriptUsedにいれる。
  List<UType> ScriptUsedTypes { get; }
  List<UType> ScriptUsedTypes1 { get; }
} // PType
} // VelraVex
