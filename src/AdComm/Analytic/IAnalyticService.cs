namespace AdComm.Analytic
{
	/// <summary>
	/// An analytics service. Every implementation in this namespace is bound as a singleton and
	/// created with the GameController; each wires its own event subscriptions.
	/// </summary>
	public interface IAnalyticService
	{
	}
}
