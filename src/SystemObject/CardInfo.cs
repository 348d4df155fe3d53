/*
 * Plain data for a card view and the controls on it, each ControlInfo naming its card in CardName;
 * Controls starts as an empty list and the int sizes start at 0.
 */
using System.Collections.Generic;

namespace Ufida.T.EAP.SystemObject
{
    /// <summary>
    /// 仿真界面的卡片
    /// </summary>
    public class CardInfo
    {
        public string ViewID;
        public string VO;
        public List<ControlInfo> Controls = new List<ControlInfo>();
    }

    /// <summary>
    /// 卡片上的控件
    /// </summary>
    public class ControlInfo
    {
        public string CardName;
        public string Name;
        public string Title;
        public string FieldName;
        public string ControlType;
        public string Parent;
        public int ColSize;
        public int RowSize;
    }
}
