/*
 * Pairs a process with a path so both travel together as one value.
 */
using System;
using System.Diagnostics;

namespace ZendaVex
{
    class HelpStarter
    {
        public Process Process;
        public String Path;

        public HelpStarter(Process process, String path)
        {
            Process = process;
            Path = path;
        }
    }
}
