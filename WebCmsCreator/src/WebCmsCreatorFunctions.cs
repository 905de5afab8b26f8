/*
 * Runs a whole site build from a definition file. Logging is set to console only with message-only
 * format, and the definition's full path and folder are resolved. The definition is then loaded
 * from XML, the output folder is set relative to the definition's folder, and the Creator is run.
 * Any exception is logged instead of being thrown, so callers cannot tell failure from success
 * except through the log.
 */
using System;
using Utility;

namespace WebCmsCreator
{
    public static class WebCmsCreatorFunctions
    {
        public static void Create(string definitionFileName)
        {
            try
            {
                Lager.logToConsole = true;
                Lager.logToFile = false;
                Lager.ConsoleLogFormat = Lager.LOGFORMAT_MESSAGEONLY;

                Lager.Write(LagerLevel.Debug, "Create started with " + definitionFileName);

                Creator creator = new Creator();

                creator.DefinitionPath = System.IO.Path.GetFullPath(definitionFileName);
                Lager.Write(LagerLevel.Warning, "Definition path is " + creator.DefinitionPath);

                creator.DefinitionDir = System.IO.Path.GetDirectoryName(creator.DefinitionPath);
                Lager.Write(LagerLevel.Warning, "Definition dir is " + creator.DefinitionDir);

                WebCmsDefinition definition = (WebCmsDefinition)MiscFunctions.XmlToObject(typeof(WebCmsDefinition), definitionFileName);
                Lager.Write(LagerLevel.Debug, "Successfully loaded " + definitionFileName);
                creator.Definition = definition;

                // With the definition in C:\site and OutputDir "out", this gives C:\site\out. An
                // absolute OutputDir is returned unchanged by Path.Combine.
                creator.OutputDir = System.IO.Path.Combine(creator.DefinitionDir, definition.OutputDir);
                Lager.Write(LagerLevel.Warning, "Output dir is " + creator.OutputDir);

                creator.Create();

                Lager.Write(LagerLevel.Debug, "Web site created!");

                Console.WriteLine(Lager.GetCountSummary());

            }
            catch (Exception ex)
            {
                Lager.Write(LagerLevel.Error, "Exception " + ex.ToString());
            }
        }
    }
}
