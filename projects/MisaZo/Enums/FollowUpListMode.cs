/*
 * Chooses whether a failure aborts, is skipped, or is retried later.
 */
namespace MisaZo.Enums
{
	public enum FollowUpListMode
	{
		AbortAndRaiseException,
		IgnoreAndContinue,
		IgnoreAndContinueAndTryAgainLater,
	}
}
