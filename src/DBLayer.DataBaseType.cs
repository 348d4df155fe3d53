namespace Ufida.T.EAP.Dal
{
    /// <summary>
    /// Implicit values are 0, 1 and 2; reordering changes any stored integer.
    /// </summary>
    public enum DataBaseType
    {
        /// <summary>
        /// SQLserver
        /// </summary>
        SqlServer,
        /// <summary>
        /// Ole
        /// </summary>
        Ole,
        /// <summary>
        /// Oracle
        /// </summary>
        Oracle
    }
}
