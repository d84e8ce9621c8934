/*
 * Abstract holder of fixed name strings. They are readonly instance fields, so reading them needs
 * an instance of a subclass, which the protected constructor allows.
 */
namespace MVVMBase.Mapping
{
    public abstract class GlobalName
    {
        public readonly string CBusPrimaryApplication = @"PrimApp";
        public readonly string DelphiHost = @"DelphiHost";
        public readonly string Controller = @"Controller";

        public readonly string UnitNetWork = @"UnitNetWork";
        public readonly string Applications = @"Applications";
        public readonly string Unit = @"Unit";

        public readonly string LoadingData = @"LoadingData";

        protected GlobalName()
        {
        }
    }
}
