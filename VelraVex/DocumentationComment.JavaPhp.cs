using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
public partial class DocumentationComment {
  /// <summary>
  /// A Javadoc block: the summary text, then "@param name text" and "@return text". A comment
  /// written without tags holds only plain lines, which are written as "//" lines. For PHP the
  /// block is PHPDoc, with types: "@param type $name text" and "@return type text"; a missing
  /// type is left out.
  /// </summary>
  static void _generateJava(List<DocumentationComment> cmts, StringBuilder res, GenParams pars, StructNode cur) {
    if(cmts == null || cmts.Count == 0) { return; }
    if(cmts[0].Typ == DocumentationCommentType.PureComment) {
      foreach(DocumentationComment a in cmts) {
        pars.OutNewline(res);
        res.AppendFormat("// {0}", a.Text);
      }
      return;
    }
    bool php = pars.Lang == TargetLang.PHP;
    var cu = cur as UMemberMethod;
    pars.OutNewline(res);
    res.Append("/**");
    foreach(DocumentationComment dc in cmts) {
      // As in the C# writer, empty texts and kinds other than summary, param and return are dropped.
      if(string.IsNullOrEmpty(dc.Text)) { continue; }
      if(dc.Typ == DocumentationCommentType.Summary) {
        pars.OutNewline(res);
        res.Append(" * ");
      }
      else if(dc.Typ == DocumentationCommentType.Return) {
        pars.OutNewline(res);
        res.Append(" * @return ");
        if(php && cur is IMember && (cur as IMember).ValTyp != null) {
          _outPhpType((cur as IMember).ValTyp, res, pars);
          res.Append(" ");
        } // if return type != null
      }
      else if(dc.Typ == DocumentationCommentType.Param && cu != null) {
        string param = dc.Param;
        ValType argType = null;
        for(int i = 0; i < cu.ParamsCount; i++) {
          var p = cu.GetParam(i);
          if(p is INameable && param == (p as INameable).Name) {
            param = (p as ITargetNameable).TargetName ?? (p as INameable).Name;
            argType = p.ValTyp;
            break;
          } // if p == ...
        } // for i
        pars.OutNewline(res);
        res.Append(" * @param ");
        if(php && argType != null) {
          _outPhpType(argType, res, pars);
          res.Append(" ");
        } // if argType
        res.AppendFormat("{0} ", param);
      }
      else { continue; }
      foreach(char t in dc.Text) {
        if(t == '\n') {
          pars.OutNewline(res);
          res.Append(" * ");
        }
        else if(t=='\t' || t=='\r') { res.Append(" "); }
        else { res.Append(t); }
      } // for t
    } // for dc : comment
    pars.OutNewline(res);
    res.Append(" */");
  } // _generateJava
  static void _generatePHP(List<DocumentationComment> cmts, StringBuilder res, GenParams pars, StructNode cur) {
    _generateJava(cmts, res, pars, cur);
  } // _generatePHP
} // DocumentationComment
} // VelraVex
