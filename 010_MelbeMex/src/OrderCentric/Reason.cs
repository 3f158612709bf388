namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// A row of the predefined lists of the order forms: a predefined reason for exam.
    /// </summary>
    public class Reason
    {
        public string Exam_Reason { get; set; }
    }
}
