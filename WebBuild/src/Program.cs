using System;
using WebCmsCreator;
using Utility;

namespace WebBuild
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                WebCmsCreatorFunctions.Create(args[0]);
                // Exit code is the count of logged errors, so zero means a clean build for calling
                // scripts.
                Environment.Exit(Lager.GetCount(LagerLevel.Error));
            }
            catch (Exception ex) 
            {
                // Failures end up here, including a missing argument; the process then exits with
                // code one.
                Console.WriteLine(ex.ToString());
                Environment.Exit(1);
            }
        }
    }
}
