// Stand-in for the CUDLR plugin: the Command attribute that names a console command.
using System;

namespace CUDLR
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public readonly string m_command;
        public readonly string m_help;

        public CommandAttribute(string command, string help)
        {
            m_command = command;
            m_help = help;
        }
    }
}
