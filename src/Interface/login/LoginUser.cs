namespace Ufida.T.EAP.Interface.login
{
    /// <summary>
    /// 登录用户
    /// </summary>
    public class LoginUser
    {
        public string UserID;
    }
}
