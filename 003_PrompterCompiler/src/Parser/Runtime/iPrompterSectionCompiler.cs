/*
 * Lets the parser send body lines and links to the current passage or choice.
 */
namespace PrompterCompiler.Parser.Runtime
{
    interface iPrompterSectionCompiler
    {
        void Parse (string line, string link = "");
    }
}
