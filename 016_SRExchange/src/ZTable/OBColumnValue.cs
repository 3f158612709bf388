namespace ZTable
{
    /// <summary>
    /// One data-driven OB measurement: its database column (without the _A/_B/_C fetus suffix),
    /// its report description and the last value set.
    /// </summary>
    public class OBColumnValue
    {
        public string Column { get; private set; }
        public string Description { get; private set; }
        public float? Value { get; private set; }

        public OBColumnValue(string column, string description)
        {
            Column = column;
            Description = description;
        }

        public void SetValue(float value)
        {
            Value = value;
        }
    }
}
