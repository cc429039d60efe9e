namespace CoreFramework
{
    /// <summary>
    /// The framework's timer. SaveDataService names it in a using alias (beside System.Threading's
    /// Timer); nothing in the game uses a member of it.
    /// </summary>
    public sealed class Timer
    {
    }
}
