namespace Bellario.Clases
{
    /// <summary>
    /// Kinds of result message in cWSValnoria.wsReturnedMessageType.
    /// </summary>
    public enum eReturnTypeWS
    {
        Normal = 0,
        Failed = 1,
        Correct = 2
    }
}
