/*
 * A contract for objects that report whether deletion or duplication is allowed, and that perform
 * either.
 */
namespace Evnorio.Smcl {
	public interface ISmclDuplicable {
		bool CanDelete { get; }
		bool CanDuplicate { get; }
		void Delete();
		void Duplicate(int delta);
	}
}
