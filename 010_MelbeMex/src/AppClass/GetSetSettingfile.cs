namespace MelbeMex.AppClass
{
    /// <summary>
    /// 011's GetSetSettingfile under the name the dashboard's code uses.
    /// </summary>
    public class GetSetSettingfile : SyroTec.Utils.GetSetSettingfile { }
}
