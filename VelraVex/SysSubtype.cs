namespace VelraVex
{
    /// <summary>
    /// реализация интерфейса IMemberSubtype для встроенных типов.
    /// </summary>
    class SysSubtype : SysMember, IMemberSubtype
    {
        /// <summary>
        /// конструктор.
        /// </summary>
        /// <param name="own">тип, член которого является данный экземпляр типа.</param>
        /// <param name="ty">тип, который представляет собой данный экземпляр подтипа параметров.</param>
        public SysSubtype(SysType own, SysType ty)
            : base(own)
        {
            this.OwnerType = own;
            this.SubType = ty;
        }

        /// <summary>
        /// тип, который представляет собой данный экземпляр подтипа параметров.
        /// </summary>
        public IType SubType { get; set; }


        /// <summary>
        /// вывод диагностики экземпляра подтипа.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Throws when SubType is null.
            return this.SubType.ToString();
        }

        public override void Link()
        {
            base.Link();
            // A nested system type is linked together with its owner; other IType implementations
            // are left as they are.
            if (SubType is SysType)
                (SubType as SysType).Link();
        }
    }
}
