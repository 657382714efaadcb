namespace MP.Stats.Services
{
    /// <summary>
    /// Timer service injected by DataPager, which calls none of its members.
    /// </summary>
    public class BlazorTimer
    {
    }
}
