namespace Ufida.T.EAP.Data
{
    /// <summary>
    /// 行状态
    /// </summary>
    public enum RowStatus
    {
        UNCHANGED,
        INSERT,
        UPDATE,
        DELETE
    }

    /// <summary>
    /// 字段类型，0 表示没有类型
    /// </summary>
    public enum DataType
    {
        Int = 1,
        Double,
        Date,
        Text
    }
}
