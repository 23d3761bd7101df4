/*
 * Writes JavaScript and PHP source text for a user type into a StringBuilder, with GenParams
 * supplying newlines and each CreateNext call opening one deeper nesting level. _generatePHP
 * writes the class header with its abstract, kind, extends and implements parts, then each member.
 * For enums it then adds fixed helper members, the lookup statics from _outEnumStaticsPhp and a
 * StaticConstruct body from _outEnumInitsPhp; other types get StaticConstruct only when they have
 * static work to do. After the closing brace it emits a top-level call to StaticConstruct and, for
 * resource types, the $names array. Enum instances are kept in two maps, one keyed by value and
 * one by upper-cased name, and the value and key lists are snapshotted after every member is
 * registered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace VelraVex
{
    /// <summary>
    /// Represents user defined structure in Unified Sharping.
    /// </summary>
    public partial class UserType : StructNode, UType
    {
        /// <summary>
        /// Builds the JS enum setup: two Hashtables, then one static instance per UserField, made
        /// from the field's default value and its name. Each instance is registered by value() in
        /// the first map and by upper-cased name in the second. Example: a field Red with default 2
        /// yields `T.Red = new T(2, "Red");`, then put(2, T.Red) and put("RED", T.Red).
        /// </summary>
        void _outEnumInitsJs(StringBuilder res, GenParams pars) {
            pars.OutNewline(res);
            res.AppendFormat("{0}.{1} = new Hashtable();", TargetName, EnumMapName);
            pars.OutNewline(res);
            res.AppendFormat("{0}.{1} = new Hashtable();", TargetName, EnumMapName2);
            foreach (IMember m in Members) {
                UserField en = m as UserField;
                if(en != null) {
                    pars.OutNewline(res);
                    res.AppendFormat("{0}.{1} = ", TargetName, en.TargetName);
                    res.AppendFormat("new {0}(", TargetName);
                    // A field without a default still gets its constructor call, with the
                    // placeholder text written where the value argument would be.
                    if(en.Default != null)
                        en.Default.Generate(res, pars);
                    else
                        res.Append(" ERROR (NULL!!!)");
                    res.AppendFormat(", \"{0}\");", en.TargetName);
                    pars.OutNewline(res);
                    res.AppendFormat("{2}.{0}.put({2}.{1}.value(), {2}.{1}); ", EnumMapName, en.TargetName, TargetName);
                    pars.OutNewline(res);
                    res.AppendFormat("{2}.{0}.put({2}.{1}.m_str.toUpperCase(), {2}.{1}); ", EnumMapName2, en.TargetName, TargetName);
                }
            }
            pars.OutNewline(res);
            // These lines follow the loop, so the value and key lists are taken only after every
            // field has been put into the map.
            res.AppendFormat("{1}.m_Values = Array.from({1}.{0}.values);", EnumMapName, TargetName);
            pars.OutNewline(res);
            res.AppendFormat("{1}.m_Keys = Array.from({1}.{0}.keys);", EnumMapName, TargetName);
        }
        /// <summary>
        /// Appends fixed JS static members for a resource type. getResourceInfo makes two passes
        /// over this.names: first a whole-name match through Utils.compareStrings, then any request
        /// ending in '.' plus a stored name. A hit returns that name joined to __dirname, and
        /// getStream throws when neither pass matches. Example: "pkg.data.txt" against ["data.txt"]
        /// misses on pass one and matches on pass two.
        /// </summary>
        void _outResourcesJS(StringBuilder res, GenParams pars) {
            pars.OutNewline(res);
            const string data = "static getNames() { return this.names; }\r\n" +
"    static getStream(name) {\r\n" +
"        let fname = this.getResourceInfo(name);\r\n" +
"        if(fname == null) throw new Exception('Resource ' + name + ' not found');\r\n" +
"        return new FileStream(fname, 'r');\r\n" +
"    }\r\n" +
"    static getResourceInfo(name) {\r\n" +
"        for (let k = 0; k < 2; k++) \r\n" +
"            for (let i = 0; i < this.names.length; i++) \r\n" +
"                if ((k == 0 && Utils.compareStrings(name, this.names[i]) == 0) || (k == 1 && name.endsWith('.' + this.names[i]))) \r\n" +
"                    return path.join(__dirname, this.names[i]);\r\n" +
"        return null;\r\n" +
"    }";
            res.Append(data);
        }

        /// <summary>
        /// Writes the PHP declaration of the type. Enums become ordinary classes with a private
        /// constructor and static instances, and anything else reaches
        /// the output as "UNKNOWN".
        /// </summary>
        void _generatePHP(StringBuilder res, GenParams pars) {
            // The documentation comment is written before the declaration line, so it sits
            // directly above the class in the output.
            if (this.DocComments != null)
                DocumentationComment.Generate(this.DocComments, res, pars, this);
            pars.OutNewline(res);
            if(this.Modifs.HasFlag(MemberModifier.Abstract))
                res.Append("abstract ");
            // Class and struct both become a PHP class, and so does an enum, whose enum behaviour
            // comes from the members added further down.
            if (Typ == TypeKind.Class || Typ == TypeKind.Struct) {
                res.Append("class ");
            }
            else if (Typ == TypeKind.Enum) {
                res.Append("class ");
            }
            else if (Typ == TypeKind.Interface) {
                res.Append("interface ");
            }
            else {
                res.Append("UNKNOWN ");
            }
            res.Append(TargetName);
            // `first` records that an implements list is open, and `firstAdded` that an extends
            // clause was already written. A later base class resets `first`, so an interface after
            // it starts a fresh " implements ". Trace: bases [Base, IA, IB] give " extends Base
            // implements IA, IB".
            bool first = false, firstAdded = false;
            // Unit-test types always extend TestCase, and their declared base list is not written
            // at all.
            if (this.IsUnitTest) {
                res.Append(" extends TestCase");
            }
            else foreach (var item in this.Basetypes) {
                // Bases whose Real link is missing become an inline error comment instead of a
                // clause.
                if (item.Real != null) {
                    // Only bases without a PriorityInterface are written; the others are passed
                    // over with no output.
                    if (item.PriorityInterface == null) {
                        if (item.IsIgnorable(pars.Lang)) {
                            res.AppendFormat(" /* extends class '{0}' ignored */ ", item.Real.Name);
                            continue;
                        }
                        // Interfaces that are system types are left out entirely.
                        if (item.IsSystem && item.Real != null && item.Real.Typ == TypeKind.Interface)
                            continue;
                        // When the type itself is an interface, its interface bases take the else
                        // branch and are listed after " extends ".
                        if (item.Real.Typ == TypeKind.Interface && this.Typ != TypeKind.Interface) {
                            if (first)
                                res.Append(", ");
                            else 
                                res.Append(" implements ");
                            first = true;
                        }
                        else {
                            // Enums never receive an extends clause from a non-interface base.
                            if(this.Typ == TypeKind.Enum)
                                continue;
                            if (firstAdded)
                                res.Append(", ");
                            else
                                res.Append(" extends ");
                            first = false;
                            firstAdded = true;
                        }
                        item.Generate(res ,pars); // save base
                    }
                }
                else {
                    res.AppendFormat(" /* error link {0} */ ", item.BaseName);
                }
            }
            pars.OutNewline(res);
            res.Append("{");
            {
                // pars2 is one level deeper than the class line and is used to indent its members.
                GenParams pars2 = pars.CreateNext();
                foreach (var member in this.Members) {
                    var mUser = member as UserMember;
                    // Static constructors are not written as methods; their bodies go into
                    // StaticConstruct below.
                    if (mUser is UserMethod && (mUser as UserMethod).IsConstructor && mUser.IsStatic)
                        continue;
                    pars.OutNewline(res);
                    mUser.Generate(res, pars2); // save class member
                }
                {
                    const string staticConstr = "StaticConstruct";
                    {
                        string sConstrName = null;
                        // The enum helpers keep the value in m_val and the name in m_str. The
                        // constructor is private, so instances are created only inside the class.
                        // __toString falls back to strval of the value when there is no name,
                        // hashCode returns the value, and compareTo orders by m_val, returning -1,
                        // 0 or 1.
                        if(this.Typ == TypeKind.Enum) { // for php
                            pars.OutNewline(res);
                            pars2 = pars.CreateNext();
                            pars2.OutNewline(res);
                            res.Append("public function value() { return $this->m_val; }");
                            pars2.OutNewline(res);
                            res.Append("private $m_val;");
                            pars2.OutNewline(res);
                            res.Append("private $m_str;");
                            pars2.OutNewline(res);
                            res.Append("private function __construct($val, $str) { $this->m_val = $val; $this->m_str = $str; }");
                            pars2.OutNewline(res);
                            res.Append("public function __toString() {");
                            pars2.OutNewline(res);
                            res.Append("    if($this->m_str != null) return $this->m_str;");
                            pars2.OutNewline(res);
                            res.Append("    return strval($this->m_val);");
                            pars2.OutNewline(res);
                            res.Append("}");
                            pars2.OutNewline(res);
                            res.Append("public function hashCode() {");
                            pars2.OutNewline(res);
                            res.Append("    return $this->m_val;");
                            pars2.OutNewline(res);
                            res.Append("}");
                            pars2.OutNewline(res);
                            res.Append("public function compareTo($v) {");
                            pars2.OutNewline(res);
                            res.Append("    if($this->m_val < $v->m_val) return -1;");
                            pars2.OutNewline(res);
                            res.Append("    if($this->m_val > $v->m_val) return 1;");
                            pars2.OutNewline(res);
                            res.Append("    return 0;");
                            pars2.OutNewline(res);
                            res.Append("}");
                            _outEnumStaticsPhp(this, res, pars2);


                            // For enums StaticConstruct is always emitted, because the instances
                            // and both maps are built inside it.
                            sConstrName = staticConstr;
                            pars2.OutNewline(res);
                            res.AppendFormat("static function {0}() {1}", sConstrName, '{');
                            _outEnumInitsPhp(this, res, pars2.CreateNext());
                            pars2.OutNewline(res);
                            res.Append("}");
                        }
                        else {
                            // initialize
                            var initializerFields = new List<UserField>();
                            // Only static fields whose default is present and not an
                            // ExpressionConstant are assigned in StaticConstruct; static fields
                            // without a default or with a constant one are not touched here.
                            foreach (IMember smemb in this.Members) {
                                if(smemb is UserField && (smemb as UserField).IsStatic)
                                {
                                    var expr = (smemb as UserField).Default;
                                    if(expr != null && !(expr is ExpressionConstant)) {
                                        initializerFields.Add(smemb as UserField);
                                    }
                                }
                            }
                            // StaticConstruct exists only when there is a non-empty static
                            // constructor body, a collected field initializer or an
                            // InternalHandles entry. Otherwise sConstrName stays null and no call
                            // is emitted after the class.
                            if ((this.StaticConstructor != null && this.StaticConstructor.Body != null && this.StaticConstructor.Body.Count > 0)
                                || initializerFields.Count > 0 || InternalHandles.Count > 0) {
                                sConstrName = staticConstr;
                                pars2.OutNewline(res);
                                pars2.OutNewline(res);
                                res.AppendFormat("static function {0}() {1}", sConstrName, '{');
                                GenParams pars3 = pars2.CreateNext();
                                if(this.StaticConstructor != null) {
                                    // import modules:
                                    foreach (var item in this.StaticConstructor.LocalImportTypes) {
                                        pars3.OutNewline(res);
                                        (item as UserType).OutImport(res, pars2);
                                    }
                                }
                                // Field initializers are written before the static constructor
                                // body, so the body runs after those fields have been assigned.
                                foreach (var uField in initializerFields) {
                                    pars3.OutNewline(res);
                                    res.AppendFormat("{0}::${1} = ", TargetName, uField.TargetName);
                                    uField.Default.Generate(res, pars3);
                                    res.Append(";");
                                }
                                if (this.StaticConstructor != null && this.StaticConstructor.Body != null)
                                {
                                    Block lines = this.StaticConstructor.Body;
                                    for (int i = 0; i < lines.Count; i++) {
                                        lines[i].Generate(res, pars3);
                                    }
                                }
                                // Each InternalHandles entry is assigned last, as TargetName::$key
                                // = value, after the constructor body.
                                foreach (var iHandle in InternalHandles) {
                                    pars3.OutNewline(res);
                                    iHandle.Key.GenerateOwner(res, pars);
                                    res.AppendFormat("{0}::${1} = ", TargetName, iHandle.Key.TargetName);
                                    iHandle.Value.Generate(res, pars3);
                                    res.Append(";");
                                }
                                pars2.OutNewline(res);
                                res.Append("}");
                            }
                            // The resource helper members go inside the class body, before its
                            // closing brace.
                            if (this.IsResource) {
                                _outResourcesPhp(res, pars.CreateNext());
                            }
                        }
                        pars.OutNewline(res);
                        res.Append("}\r\n");
                        // The static initializer is called as a top-level statement just after the
                        // class closes, so it runs as soon as the class definition has been
                        // processed.
                        if (sConstrName != null) {
                            pars.OutNewline(res);
                            res.AppendFormat("{0}::{1}();", TargetName, sConstrName);
                        }
                        if (this.IsResource) {
                            pars.OutNewline(res);
                            res.AppendFormat("{0}::$names = [", TargetName);
                            // $names lists only the file names, without directories, of the parent
                            // namespace's resources in their enumeration order. When the parent is
                            // not a Namespace or has no resources, the output is "[]". Example: a
                            // FileName of "res/a.txt" contributes "a.txt".
                            if (this.Parent is Namespace && (this.Parent as Namespace).Resources.Count > 0) {
                                bool bf = true;
                                foreach (var item in (this.Parent as Namespace).Resources) {
                                    if(!bf)
                                        res.Append(", ");
                                    else
                                        bf = false;
                                    res.AppendFormat("\"{0}\"", Path.GetFileName(item.Value.FileName));
                                }
                            }
                            res.Append("]; ");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Emits the PHP enum statics and lookups. of() returns an instance unchanged; a string is
        /// upper-cased and looked up in the name map, giving NULL when absent. Any other value is
        /// looked up in the value map, and an unknown value creates and registers a new instance
        /// named strval of the value. Example: of(7) with no member 7 builds (7, "7") and stores it
        /// under 7 and under "7".
        /// </summary>
        void _outEnumStaticsPhp(UserType en, StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res);
            res.AppendFormat("private static ${0}; ", en.EnumMapName);
            pars.OutNewline(res);
            res.AppendFormat("private static ${0}; ", en.EnumMapName2);
            pars.OutNewline(res);
            res.AppendFormat("private static $m_Values; ", en.EnumMapName2);
            pars.OutNewline(res);
            res.AppendFormat("private static $m_Keys; ", en.EnumMapName2);
            pars.OutNewline(res);
            res.Append("public static function of($val) {");
            pars.OutNewline(res);
            res.AppendFormat("    if($val instanceof {0}) ", TargetName);
            pars.OutNewline(res);
            res.Append("        return $val;");
            pars.OutNewline(res);
            res.Append("    if(is_string($val)) {");
            pars.OutNewline(res);
            res.Append("        $val = strtoupper($val);");
            pars.OutNewline(res);
            res.AppendFormat("        if (self::${0}->ContainsKey($val)) return self::${0}->Get($val);", en.EnumMapName2);
            pars.OutNewline(res);
            res.AppendFormat("        return NULL;", en.EnumMapName);
            pars.OutNewline(res);
            res.Append("    }");
            pars.OutNewline(res);
            res.AppendFormat("    if (self::${0}->ContainsKey($val)) return self::${0}->Get($val);", en.EnumMapName);
            pars.OutNewline(res);
            res.AppendFormat("    $item = new {0}($val, strval($val));", TargetName);
            pars.OutNewline(res);
            res.AppendFormat("    self::${0}->Put($val, $item);", en.EnumMapName);
            pars.OutNewline(res);
            res.AppendFormat("    self::${0}->Put($item->m_str, $item);", en.EnumMapName2);
            pars.OutNewline(res);
            res.Append("    return $item; ");
            pars.OutNewline(res);
            res.Append("}");
            pars.OutNewline(res);
            // isDefined compares with ===, so the string "2" does not match the key 2. It reads
            // the m_Keys snapshot, so instances that of() creates later are not counted.
            res.Append("public static function isDefined($val) {");
            pars.OutNewline(res);
            res.Append("    for($i = 0; $i < count(self::$m_Keys); $i++)");
            pars.OutNewline(res);
            res.Append("        if(self::$m_Keys[$i] === $val)");
            pars.OutNewline(res);
            res.Append("            return TRUE;");
            pars.OutNewline(res);
            res.Append("    return FALSE; ");
            pars.OutNewline(res);
            res.Append("}");
            pars.OutNewline(res);
            // getValues hands back the m_Values snapshot wrapped as a MyList rather than as a raw
            // PHP array.
            res.Append("public static function getValues() {");
            pars.OutNewline(res);
            // Arrays are MyList objects in PHP.
            res.Append("    return MyList::WrapArray(self::$m_Values); ");
            pars.OutNewline(res);
            res.Append("}");
        }
        /// <summary>
        /// This is the PHP counterpart of the JS enum setup and runs inside StaticConstruct. It
        /// creates the two Dictionaries, builds each field instance from its default and its name,
        /// then Puts it by value() and by strtoupper of its name.
        /// </summary>
        void _outEnumInitsPhp(UserType en, StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res);
            res.AppendFormat("self::${0} = new Dictionary();", en.EnumMapName);
            pars.OutNewline(res);
            res.AppendFormat("self::${0} = new Dictionary();", en.EnumMapName2);
            foreach (IMember m in en.Members) {
                UserField en_item = m as UserField;
                if(en_item != null) {
                    pars.OutNewline(res);
                    res.AppendFormat("self::${0} = ", en_item.TargetName);
                    res.AppendFormat("new {0}(", en.TargetName);
                    if(en_item.Default != null)
                        en_item.Default.Generate(res, pars);
                    else
                        res.Append(" ERROR (NULL!!!)");
                    res.AppendFormat(", \"{0}\");", en_item.TargetName);
                    pars.OutNewline(res);
                    res.AppendFormat("self::${0}->Put(self::${1}->value(), self::${1}); ", en.EnumMapName, en_item.TargetName);
                    pars.OutNewline(res);
                    res.AppendFormat("self::${0}->Put(strtoupper(self::${1}->m_str), self::${1}); ", en.EnumMapName2, en_item.TargetName);
                }
            }
            pars.OutNewline(res);
            // array_slice(…, 0) returns a separate array, so m_Values does not change when of()
            // later Puts new instances into the map.
            res.AppendFormat("self::$m_Values = array_slice(self::${0}->GetValues()->items, 0);", en.EnumMapName);
            pars.OutNewline(res);
            res.AppendFormat("self::$m_Keys = array_slice(self::$mapIntToEnum->GetKeys()->items, 0);", en.EnumMapName);
        }
        /// <summary>
        /// Appends the PHP resource members. GetResourceInfo first compares names
        /// case-insensitively and then accepts an ends-with match on '.' plus a stored name, both
        /// passing TRUE to the Utils helpers; a hit returns the name under __DIR__. GetStream opens
        /// the match for binary reading and throws Error when nothing matches. $names is filled
        /// after the class closes.
        /// </summary>
        void _outResourcesPhp(StringBuilder res, GenParams pars)
        {

            pars.OutNewline(res);
            const string data = "static $names;\r\n" +
"    static function GetNames() { return MyList::WrapArray({0}::$names); }\r\n" +
"    static function &GetStream($name) {\r\n" +
"        $fname = {0}::GetResourceInfo($name);\r\n" +
"        if($fname == NULL) throw new Error('Resource '.$name.' not found');\r\n" +
"        $res = fopen($fname, 'rb'); return $res;\r\n" +
"    }\r\n" +
"    static function GetResourceInfo($name) {\r\n" +
"        for ($k = 0; $k < 2; $k++) \r\n" +
"            for ($i = 0; $i < count({0}::$names); $i++) \r\n" +
"                if (($k == 0 && Utils::CompareStrings($name, {0}::$names[$i], TRUE) == 0) || ($k == 1 && Utils::EndsWithString($name, '.'.{0}::$names[$i], TRUE))) {\r\n" +
"                    $res = __DIR__.'/'.{0}::$names[$i]; return $res;\r\n" +
"                }\r\n" +
"        return NULL;\r\n" +
"    }";
            // The placeholder is substituted with Replace rather than AppendFormat because the
            // template contains literal braces, which AppendFormat would reject as a malformed
            // format string.
            res.Append(data.Replace("{0}", TargetName));
        }
    }
}
