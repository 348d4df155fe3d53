namespace Ufida.T.EAP.Dal
{
    /// <summary>
    /// Values run 0 to 3 in declared order; inserting one shifts every later value.
    /// </summary>
    public enum Relation
    {
        /// <summary>
        /// 一对一关系
        /// </summary>
        ONE_ONE,
        /// <summary>
        /// 一对多关系
        /// </summary>
        ONE_MANY,
        /// <summary>
        /// 多对一关系
        /// </summary>
        MANY_ONE,
        /// <summary>
        /// 多对多关系
        /// </summary>
        MANY_MANY
    }
}
