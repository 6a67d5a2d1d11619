/*
 * Checks a requested memory amount against a fresh memory snapshot and, when it does not fit, asks
 * the user whether to continue anyway.
 */
using System;
using ElvoTra.PInvoke.Memory.Diagnostics;

namespace ElvoTra.Base
{
    public static class MemoryChecker
    {
        public static bool IsEnoughAvailableAskUser(long aNeededBytes)
        {
            MemoryInfoSnapshot memory = MemoryInfoSnapshot.Create();
            // The limit is the smallest of available physical memory, free process address space
            // and available page file; for example, 8 GB, 100 GB and 3 GB give 3 GB. The dialog
            // still shows only the physical figure as available.
            long spaceCommitLimitByte = Math.Min(memory.SystemAvailablePhysicalMemory, memory.ProcessAvailableAddressSpace);
            spaceCommitLimitByte = Math.Min(spaceCommitLimitByte, memory.SystemAvailablePageFile);

            // The user's OK/Cancel choice decides the result only in the shortage case; otherwise
            // the method returns true without showing a dialog.
            if (aNeededBytes > spaceCommitLimitByte)
            {
                string neededString = StringHelper.NumberOfBytesToStringWithUnit(aNeededBytes);
                string actualString = StringHelper.NumberOfBytesToStringWithUnit(memory.SystemAvailablePhysicalMemory);
                bool userWantsToContinue = DialogHelper.ShowOKCancel("This action requires more computer memory than available:\nNeeded: " + neededString + "\nAvailable: " + actualString +
                    "\n\nIf you proceed, the system might freeze and measurements could crash.\n\nReally proceed?", "ElvoTra Memory Problem", ElvoTraDialogIcon.Warning).IsYesOrOK();
                return userWantsToContinue;
            }
            return true;
        }
    }

}
