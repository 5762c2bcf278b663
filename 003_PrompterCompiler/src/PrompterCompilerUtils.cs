/*
 * Holds the extension used for prompt script files, as a static value.
 */
namespace PrompterCompiler
{
    public class PrompterCompilerUtils
    {
        public static string prompter_extension = ".prompt";

        public PrompterCompilerUtils() {}
    }
}
