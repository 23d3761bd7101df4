/*
 * The Java open variant calls FileStreamJavaConstr with false as the third argument.
 */
namespace VelraVex.Hardcode
{
    class FileStreamOpenJava : FileStreamJavaConstr
    {
        public FileStreamOpenJava(SysMethod own, TargetLang lng) : base(own, lng, false)
        { }
    }
}
