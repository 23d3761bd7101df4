/*
 * Opens a file stream by calling FileStreamConstr with false as the third argument.
 */
namespace VelraVex.Hardcode
{
    class FileStreamOpen : FileStreamConstr
    {
        public FileStreamOpen(SysMethod own, TargetLang lng) : base(own, lng, false)
        { }
    }
}
