/*
 * Validation that returns a bool and can replace the caller's message through ref.
 */
namespace ValtaTo.Interfaces
{
	public interface IValidateable
	{
		bool Validate(ref string msg);
	}
}
