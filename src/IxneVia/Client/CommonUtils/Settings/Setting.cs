namespace IxneVia.Client.CommonUtils.Settings
{
    /// <summary>
    /// One named value of a settings page; reads as its value.
    /// </summary>
    public class Setting<T>
    {
        public Setting(string i_Name, T i_DefaultValue)
        {
            Name = i_Name;
            Value = i_DefaultValue;
        }

        public string Name { get; private set; }

        public T Value { get; set; }

        public static implicit operator T(Setting<T> i_Setting)
        {
            return i_Setting.Value;
        }
    }
}
