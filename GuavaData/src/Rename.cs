/*
 * A transform with only an empty constructor and no behavior of its own.
 */
namespace GuavaData
{
    public class Rename :	Transform
    {
        public Rename()
        {
        }
    }
}
