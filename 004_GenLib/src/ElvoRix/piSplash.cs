/*
 * Declares an empty splash class that has only a default constructor.
 */
namespace GenLib.ElvoRix
{
  public class piSplash
  {
    public piSplash()
    {

    }

  }
}
