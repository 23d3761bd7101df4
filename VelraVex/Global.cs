/*
 * Holds static references to the linker and language-support objects, reachable from anywhere.
 */
namespace VelraVex
{
    public static class Global
    {
        public static Linker Linker;
        public static TargetLangSupport LangSupport;
    }
}
