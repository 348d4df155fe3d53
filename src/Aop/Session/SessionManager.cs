/*
 * Keeps the current user's session per thread. SessionManager holds one UserSession in a
 * [ThreadStatic] field, so each thread sees only what it set there and starts with null.
 * UserSession stores named attributes in a Hashtable.
 */
using System;
using System.Collections;

namespace Ufida.T.EAP.Aop.Session
{
    /// <summary>
    /// 用户会话: 登录后保存 dsName, user, lang 等属性
    /// </summary>
    public class UserSession
    {
        private Hashtable attributes = new Hashtable();

        public object getAttribute(string name)
        {
            return attributes[name];
        }

        public void setAttribute(string name, object value)
        {
            attributes[name] = value;
        }
    }

    /// <summary>
    /// 当前线程的用户会话，没有时为null
    /// </summary>
    public class SessionManager
    {
        [ThreadStatic]
        private static UserSession session;

        public static UserSession getSession()
        {
            return session;
        }

        public static void setSession(UserSession userSession)
        {
            session = userSession;
        }
    }
}
