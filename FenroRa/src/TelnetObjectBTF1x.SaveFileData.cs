/*
 * Commit writes a parsed save file back to the device one line at a time. For each section that is
 * not read-only, it sends the section's line and waits for an ack or nak. Only if that succeeds
 * does it send each non-read-only item line the same way. Waiting is a Monitor.Wait on ExecuteLock
 * until ExecuteSuccessCount plus ExecuteFailedCount reaches one or ExecuteFail is set, the state
 * that the callbacks handed to each AckNakWaiter work with. Naks are tallied and reported together
 * as one exception after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using static FenroRa.AA_MADI;
using CaldaDor;
using static FenroRa.FirmwareUpload;
using Helpers;
using TallyEditor;

namespace FenroRa
{
  public partial class TelnetObjectBTF1x : TelnetObject, IMIBII, INetworkConfig, IMatrixAvailable, IDiagnostics, ISubscription, IFirmwareStatus, INotifyPropertyChanged, IFirmwareUpload, IAuthDB, ILogo, ISFP, IFirmwareVersion, IFactoryReset, IAPI1_Cards, TelnetObject.ISaveFileData, TallyEditor.IGPIOs, IInputPorts, IOutputPorts, ISTM32
  {
      internal partial class SaveFileDataBTF1x : SaveFileData
      {
        public override void Commit()
        {
          // Need counts sections answered with a nak; want counts naks only from ReadWrite items.
          int executeFailedCountNeed = 0, executeFailedCountWant = 0;

          // Held for the whole commit; Monitor.Wait below releases it while blocked so the reply
          // callbacks can take it.
          Monitor.Enter(ExecuteLock);
          ExecuteFail = null;
          try
          {
            // Now go through and do all the settings
            foreach (KeyValuePair<string, Section> section in Sections)
            {
              // always ignore read onlys
              eAccess access = section.Value.Access();
              if (access == eAccess.ReadOnly) { continue; }

              // Execute the section
              ExecuteSuccessCount = 0;
              ExecuteFailedCount = 0;
              // The waiter is queued before the line is sent, both under the cache lock, so the
              // reply to this line already has a waiter to land on.
              lock (Target.SectionCacheLock)
              {
                Target.AckNakQueue_SectionCacheLocked(new AckNakWaiter(ExecuteDoneDisconnected, ExecuteDoneSuccess, ExecuteDoneFailed));
                Target.WriteClient_SendRaw_SectionCacheLocked(Encoding.ASCII.GetBytes(section.Value.TheLine.Text + "\n"));
              }
              while (ExecuteSuccessCount + ExecuteFailedCount != 1)
              {
                if (ExecuteFail != null)
                {
                  // A disposed connection, or any failure on a ReadWrite section, aborts the whole
                  // commit; for other access levels the error is dropped and the loop goes back to
                  // waiting.
                  if (ExecuteFail is ObjectDisposedException || access == eAccess.ReadWrite)
                  {
                    throw ExecuteFail;
                  }
                  else
                  {
                    ExecuteFail = null;
                  }
                }
                else
                {
                  Monitor.Wait(ExecuteLock);
                }
              }
              executeFailedCountNeed += ExecuteFailedCount;
              // A section answered with a nak skips all of its items.
              if (ExecuteFailedCount != 0)
              {
                continue;
              }

              // go through the items
              foreach (ItemValue item in section.Value.Items)
              {
                if (item.Access == eAccess.ReadOnly) { continue; }

                // Execute the item
                ExecuteSuccessCount = 0;
                ExecuteFailedCount = 0;
                lock (Target.SectionCacheLock)
                {
                  Target.AckNakQueue_SectionCacheLocked(new AckNakWaiter(ExecuteDoneDisconnected, ExecuteDoneSuccess, ExecuteDoneFailed));
                  Target.WriteClient_SendRaw_SectionCacheLocked(Encoding.ASCII.GetBytes(item.TheLine.Text + "\n"));
                }
                while (ExecuteSuccessCount + ExecuteFailedCount != 1)
                {
                  if (ExecuteFail != null)
                  {
                    // Same rule as for sections, judged by the item's own access level.
                    if (ExecuteFail is ObjectDisposedException || item.Access == eAccess.ReadWrite)
                    {
                      throw ExecuteFail;
                    }
                    else
                    {
                      ExecuteFail = null;
                    }
                  }
                  else
                  {
                    Monitor.Wait(ExecuteLock);
                  }
                }
                // Naks from items that are neither ReadOnly nor ReadWrite are not counted, so they
                // never cause an exception.
                if (item.Access == eAccess.ReadWrite)
                {
                  executeFailedCountWant += ExecuteFailedCount;
                }
              }
            }
          }
          catch (Exception ex)
          {
            throw ex;
          }
          finally
          {
            Monitor.Exit(ExecuteLock);
          }
          // For example, 2 failed sections and 3 failed ReadWrite items give "2 sections and 3
          // parameters failed"; only one of these three exceptions is ever thrown.
          if (executeFailedCountNeed != 0 && executeFailedCountWant != 0)
          {
            throw new Exception(executeFailedCountNeed.ToString() + " sections and " + executeFailedCountWant.ToString() + " parameters failed");
          }
          if (executeFailedCountNeed != 0)
          {
            throw new Exception(executeFailedCountNeed.ToString() + " sections failed");
          }
          if (executeFailedCountWant != 0)
          {
            throw new Exception(executeFailedCountWant.ToString() + " parameters failed");
          }
        }
        static readonly char[] SplitterCharDot = new char[] { '.' };
      }
  }
}
