/*
 * Reads an MSBuild-style project XML file into a list of ProjectFile entries classified by kind,
 * and reports problems to the owning Solution through AddError. Parse reads PropertyGroup for
 * output type, framework and root namespace, then reads ItemGroup items with Include or Remove
 * attributes. Included paths and removal patterns are collected upper-cased in delFiles. Only when
 * the framework starts with netcoreapp does _addFiles then scan the project folder recursively for
 * files not already listed or removed. Error pairs a message with a location, which may be
 * explicit or taken from the nearest StructNode ancestor that has one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using UColl = System.Collections.ObjectModel;

namespace VelraVex
{
  public class Project
  {
    public string Name;
    public string FullPath;
    public string RootNamespace;
    public bool Ignored;
    public MProjectType Typ;
    public Solution Owner;
    public List<ProjectFile> Files = new List<ProjectFile>();
    public Project(Solution sol) { Owner = sol; }

    /// <summary>
    /// Gets the string with Project type and name
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new System.Text.StringBuilder();
      sb.AppendFormat("{0}: {1}", Typ, Name);
      return sb.ToString();
    }

    /// <summary>
    /// Loads project's data into structure
    /// </summary>
    public void Parse()
    {
      if (FullPath == null) return;
      // Clearing first lets repeated calls rebuild the list instead of appending duplicates.
      Files.Clear();

      if( !File.Exists( FullPath ) )
      {
        Owner.AddError(string.Format("File '{0}' not found", FullPath));
        return;
      }

      XmlDocument x = new XmlDocument();
      try { x.Load(FullPath); }
      catch (Exception e)
      {
        Owner.AddError(string.Format("File '{0}' has bad XML format ({1})", FullPath, e.Message));
        return;
      }

      bool bNet = false;
      List<string> delFiles = new List<string>();
      foreach( XmlNode xn in x.DocumentElement.ChildNodes )
      {
        if (xn.LocalName == "PropertyGroup") 
        {
          foreach (XmlNode nn in xn.ChildNodes)
          {
            if (nn.LocalName == "OutputType") {
              // Only Exe and Library are accepted; any other OutputType stops parsing, and the
              // files collected so far stay in Files.
              if (nn.InnerText == "Exe") Typ = MProjectType.Exe;
              else if (nn.InnerText == "Library") Typ = MProjectType.Lib;
              else {
                Owner.AddError(string.Format("Project type '{0}' not supported", nn.InnerText));
                return;
              }
            } else if (nn.LocalName == "TargetFramework" && nn.InnerText.StartsWith("netcoreapp")) 
              bNet = true;
            else if (nn.LocalName == "RootNamespace") RootNamespace = nn.InnerText;
          }
        } // PropertyGroup
        
        if (xn.LocalName == "ItemGroup")
        {
          foreach (XmlNode nn in xn.ChildNodes)
          {
            // Text and comment nodes have null Attributes, so they are skipped here.
            if( nn.Attributes == null ) continue;
            if( nn.Attributes["Include"] != null )
            {
              ProjectFile f = new ProjectFile(){ Project = this, Typ = MFileType.Other };
              // Include paths resolve against the project's directory, with backslashes turned
              // into the platform separator; for example, "Sub\A.cs" in /p/x.csproj becomes
              // /p/Sub/A.cs.
              f.FullPath = Path.GetFullPath( Path.Combine( Path.GetDirectoryName(FullPath), nn.Attributes["Include"].Value.Replace('\\', Path.DirectorySeparatorChar) ) );
              if( nn.LocalName == "Compile" ) f.Typ = MFileType.Code;
              else if( nn.LocalName == "EmbeddedResource" ) f.Typ = MFileType.Resx;
              else if( nn.LocalName == "Content" || nn.LocalName == "None" ) // Try to parse this data file
              {
                foreach( XmlNode nn2 in nn.ChildNodes )
                  if( nn2.LocalName == "CopyToOutputDirectory" ) 
                    if( nn2.InnerText == "PreserveNewest" || nn2.InnerText == "Always" ) 
                      f.Typ = MFileType.Data ;
                
                // A Content or None item without CopyToOutputDirectory set to PreserveNewest or
                // Always is kept only if it is a None item with an html or image extension;
                // otherwise it is skipped.
                if( f.Typ != MFileType.Data ) // Try to parse as doc file
                {
                  if( nn.LocalName == "None" ) // Should be doc
                  {
                    string sExt = Path.GetExtension(f.FullPath).ToLower();
                    if (sExt == ".html") f.Typ = MFileType.DocHtml;
                    else if (sExt == ".png" || sExt == ".gif" || sExt == ".jpg" || sExt == ".jpeg" || sExt == ".bmp")
                      f.Typ = MFileType.DocImage;
                  }
                  
                  if( f.Typ == MFileType.Other ) continue;
                }
              }
              else continue;

              foreach (XmlNode nn2 in nn.ChildNodes)
                if (nn2.LocalName == "Link") f.AsLink = true;
              
              Files.Add(f);
              // The upper-cased path lets _addFiles compare case-insensitively and skip files
              // already added here, so they are not listed twice.
              delFiles.Add(f.FullPath.ToUpper());
            }
            else if( nn.Attributes["Remove"] != null )
            {
              string sFile = nn.Attributes["Remove"].Value;
              bool bMask = false;
              // A trailing "\**" removes a whole folder: the suffix is stripped so the rest can be
              // resolved, then appended again, and _addFiles matches directories against it.
              if (sFile.EndsWith("\\**"))
              {
                bMask = true;
                sFile = sFile.Substring(0, sFile.Length - 3);
              }
              string s = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(FullPath), sFile.Replace('\\', Path.DirectorySeparatorChar))).ToUpper();
              if (bMask) s += "\\**";
              // Duplicate removal entries are ignored, so each pattern appears once.
              if(!delFiles.Contains(s)) delFiles.Add(s);
            }
          }
        }
      }

      // Projects not targeting netcoreapp get only their explicitly listed items.
      if( !bNet ) return;

      _addFiles(Path.GetDirectoryName(FullPath), delFiles);
    }

    /// <summary>
    /// Recursively adds .cs files as Code, doc*.html as DocHtml and docimage*.* as DocImage from
    /// dir, skipping any path in delFiles, then descends into subfolders.
    /// </summary>
    void _addFiles(string dir, List<string> delFiles)
    {
      foreach( string s in Directory.GetFiles(dir, "*.cs") ) 
        if( !delFiles.Contains(s.ToUpper()) ) 
          Files.Add( new ProjectFile() { FullPath = s, Project = this, Typ = MFileType.Code });
          
      foreach (string s in Directory.GetFiles(dir, "doc*.html"))
        if (!delFiles.Contains(s.ToUpper()))
          Files.Add(new ProjectFile() { FullPath = s, Project = this, Typ = MFileType.DocHtml });
          
      foreach (string s in Directory.GetFiles(dir, "docimage*.*"))
        if (!delFiles.Contains(s.ToUpper()))
          Files.Add(new ProjectFile() { FullPath = s, Project = this, Typ = MFileType.DocImage });
          
      foreach( string s in Directory.GetDirectories(dir) )
      { 
        string s2 = s.ToUpper();
        // Folders ending in .VS and folders removed with a "\**" pattern are not descended into.
        if( s2.EndsWith("\\.VS") ) continue; 
        if( delFiles.Contains(s2+"\\**") ) continue; 
        // BIN and OBJ are skipped only directly under the project folder; folders with those names
        // deeper down are still scanned.
        if( dir == Path.GetDirectoryName(FullPath) ) // top dir
        {
          string sDir = Path.GetFileName(s).ToUpper();
          if( sDir == "BIN" || sDir == "OBJ" ) continue;
        } 
        _addFiles(s, delFiles);
      }
    }
  }
  
  /// <summary>
  /// Holds a diagnostic message tied to a StructNode, with a flag marking it as a warning.
  /// </summary>
  public class Error
  {
    public StructNode Owner;
    private MFilePos m_Loc;

    public string Message;
    public bool Warning;
    public Error(StructNode owner, string msg, ProjectFile f = null, int pos = 0) 
    { 
      Owner = owner; 
      Message = msg;

      // When a file is given, the location is a zero-width span at pos; otherwise Loc falls back
      // to the owner chain.
      if( f != null ) 
        Loc = new MFilePos(){ File = f, BeginChar = pos, EndChar = pos };
    }
    public MFilePos Loc
    {
      get
      {
        // An explicit location wins; otherwise the Parent chain is walked up to the first node
        // that has a Loc, and the result is null if none does.
        if (m_Loc != null) return m_Loc;
        if (Owner != null)
        {
          for (StructNode n = Owner; n != null; n = n.Parent as StructNode)
            if (n.Loc != null) return n.Loc;
        }
        return null;
      }
      set { m_Loc = value; }
    }
    public override string ToString()
    {
      // The owner's text is appended in parentheses, for example "msg (node)".
      if (Owner != null) return string.Format("{0} ({1})", Message, Owner);
      else return Message;
    }
  }
}
