// Stand-in for Microsoft.Practices.Unity (the served Unity 5 has no such namespace): only the type
// that the database loader's actions take as a parameter.
namespace Microsoft.Practices.Unity
{
    public class UnityContainer
    {
    }
}
