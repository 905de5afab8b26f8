/*
 * Declares an empty public class in the WebCmsCreator namespace.
 */
namespace WebCmsCreator
{
    public class Class1
    {



    }
}
