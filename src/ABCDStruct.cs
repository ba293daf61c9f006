/*
 * Holds the four 32-bit state words of an MD5 hash context.
 */
namespace CloudTaobao
{
    #region MD5 Hash Context class
    internal struct ABCDStruct
    {
        public uint A;
        public uint B;
        public uint C;
        public uint D;
    }
    #endregion
}
