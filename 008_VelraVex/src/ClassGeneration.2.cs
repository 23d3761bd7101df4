using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
public partial class DocumentationComment {
  /// <summary>
  /// A Javadoc block: the summary text, then "@param name text" and "@return text". A comment
  /// written without tags holds only plain lines, which are written as "//" lines.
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
      }
      else if(dc.Typ == DocumentationCommentType.Param && cu != null) {
        string param = dc.Param;
        for(int i = 0; i < cu.ParamsCount; i++) {
          var p = cu.GetParam(i);
          if(p is INameable && param == (p as INameable).Name) {
            param = (p as ITargetNameable).TargetName ?? (p as INameable).Name;
            break;
          } // if p == ...
        } // for i
        pars.OutNewline(res);
        res.AppendFormat(" * @param {0} ", param);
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
  /// <summary>
  /// A PHPDoc block like the Javadoc one, with types: "@param type $name text" and
  /// "@return type text"; a missing type is left out.
  /// </summary>
  static void _generatePHP(List<DocumentationComment> cmts, StringBuilder res, GenParams pars, StructNode cur) {
    if(cmts == null || cmts.Count == 0) { return; }
    if(cmts[0].Typ == DocumentationCommentType.PureComment) {
      foreach(DocumentationComment a in cmts) {
        pars.OutNewline(res);
        res.AppendFormat("// {0}", a.Text);
      }
      return;
    }
    var cu = cur as UMemberMethod;
    pars.OutNewline(res);
    res.Append("/**");
    foreach(DocumentationComment dc in cmts) {
      if(string.IsNullOrEmpty(dc.Text)) { continue; }
      if(dc.Typ == DocumentationCommentType.Summary) {
        pars.OutNewline(res);
        res.Append(" * ");
      }
      else if(dc.Typ == DocumentationCommentType.Return) {
        pars.OutNewline(res);
        res.Append(" * @return ");
        if(cur is IMember && (cur as IMember).ValTyp != null) {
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
        if(argType != null) {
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
  } // _generatePHP
} // DocumentationComment
} // VelraVex
