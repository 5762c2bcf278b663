/*
 * Defines an exception hierarchy rooted at PrompterCompilerException, so callers can catch every
 * compiler error at once or a specific case such as a duplicate passage title or an unresolved
 * link.
 */
using System;

namespace PrompterCompiler.Exceptions
{
    class PrompterCompilerException : Exception
    {
        public PrompterCompilerException(string message) : base (message) {}
    }

    class PassageTitleDuplicateException : PrompterCompilerException
    {
        public PassageTitleDuplicateException(string message) : base (message) {}
    }
    class SectionLinkNotFoundException : PrompterCompilerException
    {
        public SectionLinkNotFoundException(string message) : base (message) {}
    }
    class CompilationException : PrompterCompilerException
    {
        public CompilationException(string message) : base (message) {}
    }
}
