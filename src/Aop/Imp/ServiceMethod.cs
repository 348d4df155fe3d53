using System;

namespace Ufida.T.EAP.Aop.Imp
{
    /// <summary>
    /// 服务方法的事务方式
    /// </summary>
    public enum AutoTran
    {
        不控制,
        简单事务,
        自动事务
    }

    /// <summary>
    /// 服务方法: 运行服务方法的调用者把它放在线程的数据槽 "s_m_Attribute" 里
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServiceMethod : Attribute
    {
        public AutoTran AutoTran;
        public System.Transactions.IsolationLevel IsolationLevel;
    }
}
