namespace RalsaFen.Client.Common
{
    /// <summary>
    /// Wraps one value as a document, as the raw command that Ho and HoMySql send to AdvProc.
    /// </summary>
    public class value<T>
    {
        public value(T v)
        {
            Value = v;
        }

        public T Value { get; set; }
    }
}
