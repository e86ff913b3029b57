/// <summary>
/// Pairs Subscribe and Unsubscribe with a settable flag that records the current state.
/// </summary>
public interface ISubscribable
{
    bool IsSubscribed { get; set; }

    void Subscribe();

    void Unsubscribe();
}
