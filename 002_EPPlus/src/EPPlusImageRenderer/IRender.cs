/*
 * Declares a single Render method that takes an argument of type T.
 */
namespace EPPlusImageRenderer
{
    internal interface IRender<T>
    {
        void Render(T renderer);
    }
}
