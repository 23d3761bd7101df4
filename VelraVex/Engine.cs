namespace VelraVex
{
    /// <summary>
    /// Start-up of the converter: installs the process-wide linker and naming rules, then reads
    /// the descriptions of the system types.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// The program's version, written into saved project files.
        /// </summary>
        public static string Version
        {
            get { return typeof(Engine).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// baseDir is the folder that holds the data folder C#. Missing data throws; errors in the
        /// description files are collected in SystemHelper.Errors.
        /// </summary>
        public static void Initialize(string baseDir)
        {
            // The linker comes first, because the types created while the descriptions are read
            // link through it.
            Global.Linker = new RealLinker();
            Global.LangSupport = new RealLangSupport();
            SystemHelper.Initialize(baseDir);
        }
    }
}
