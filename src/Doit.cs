/// <summary>
/// Declares a single parameterless doit action for implementing types to provide.
/// </summary>
public interface Doit
{ 
	void doit();
}
