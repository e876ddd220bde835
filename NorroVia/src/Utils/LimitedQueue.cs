/*
 * Command queue built on a linked list: Enqueue decides under a lock whether an item is dropped,
 * rejected, held back or added, and Dequeue takes from the head. While the controller is offline,
 * items are dropped unless a router firmware upgrade is running or force is set. Embedded preset
 * commands may need the user's confirmation, and embedded commands for a filtered line/id pair
 * wait in a side list until RemoveFilter appends them. The lock and the confirmation Policy are
 * static, so every queue shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace NorroVia.Utils
{
    /// <summary>
    /// A Queue with limited length
    /// </summary>
    public class LimitedQueue<T> : LinkedList<T>
    {
        public enum EPolicy { UNK, YES, NO };

        #region properties & fields

        /// <summary>
        /// Supplies the connection flag and controller state checked on each Enqueue.
        /// </summary>
        private NorroVia.ViewModels.ControllerViewModel cvm;

        /// <summary>
        /// Static, so Enqueue and Dequeue on every instance share one lock.
        /// </summary>
        private static Object Sync = new Object();

        /// <summary>
        /// Stored answer for preset confirmation: UNK asks the user, NO rejects silently, YES sends
        /// without asking.
        /// </summary>
        public static EPolicy Policy { get; set; }
        private static bool policyDinamic;
        /// <summary>
        /// When false, Enqueue never stores the user's answer and the setter resets Policy to UNK,
        /// so while Policy stays UNK each preset command is asked anew.
        /// </summary>
        public static bool PolicyDynamic { 
            get
            {
                return policyDinamic;
            }
            set
            {
                policyDinamic = value;
                if (!policyDinamic) Policy = EPolicy.UNK;
            }
        }

        /// <summary>Gets the limit.</summary>
        public int Limit { get; set; }

        /// <summary>
        /// False only when the user declined, the policy is NO, or the limit is full; items dropped
        /// while offline or disabled, or held by a filter, leave it true.
        /// </summary>
        public bool Success { get; set; }

        #endregion
        #region ctor

        /// <summary>
        /// Creates a new queue with a preset limit
        /// </summary>
        /// <param name="limit">Maximum number of entries</param>
        public LimitedQueue(int limit, NorroVia.ViewModels.ControllerViewModel _cvm)
        {
            cvm = _cvm;

            // Policy is static, so constructing any queue resets the answer for all of them.
            Policy = EPolicy.UNK;                             //preset send confirmation answer
            Limit = limit;
            PolicyDynamic = false;                      //policy is fix
        }

        #endregion
        #region filter enqueue/dequeue

        private List<NorroVia.Models.ObjectAddressModel> filterList = new List<NorroVia.Models.ObjectAddressModel>();
        private List<T> filtered = new List<T>();

        /// <summary>
        /// Also drops held-back items and all filters.
        /// </summary>
        public void Clear()
        {
            base.Clear();
            filtered.Clear();
            filterList.Clear();
        }

        /// <summary>
        /// Removes the first enty of the queue
        /// </summary>
        public T Dequeue()
        {
            T val;

            lock (Sync)
            {

                // ElementAt throws on an empty queue, so callers must check Count first.
                val = this.ElementAt(0);

                RemoveFirst();
            }

            return val;
        }

        public bool Disabled { get; set; }

        /// <summary>
        /// Adds an item
        /// </summary>
        public void Enqueue(T item, bool atBeginning = false, bool force = false)
        {
            App app;
            NorroVia.Models.CommandModel cmd;
            ushort cmdSub;

            Success = true;
            if (Disabled) return;           //if queue is inhibited (disabled), skip enqueuing

            lock (Sync)
            {

                app = System.Windows.Application.Current as App;

                cmd = item as NorroVia.Models.CommandModel;
                // Offline, items are dropped with Success still true unless a firmware upgrade is
                // in progress or force is set.
                if (!cvm.IsConnected)
                {
                    Success = true;

                    if(cvm.State != NorroVia.ViewModels.ControllerViewModel.EState.ROUTER_FIRMWARE_UPGRADE &&
                        cvm.State != NorroVia.ViewModels.ControllerViewModel.EState.ROUTER_FIRMWARE_UPGRADE_PAUSE &&
                        !force)
                    {
                        app.Log.Log("not enqueued", KindStringPair.EKind.DEBUG);
                        return;
                    }
                }

                switch (cvm.State)
                {
                    // During a firmware upgrade no confirmation is asked for any command.
                    case NorroVia.ViewModels.ControllerViewModel.EState.ROUTER_FIRMWARE_UPGRADE:
                    case NorroVia.ViewModels.ControllerViewModel.EState.ROUTER_FIRMWARE_UPGRADE_PAUSE:
                        break;
                    default:
                        if (cmd != null)        //is command
                        {
                            if (cmd.Command == NorroVia.Models.ApplicationModel.HOST_CMD_BRIDGE)    //if embedded
                            {
                                cmdSub = cmd.EmbeddedCommand;

                                // Only embedded preset commands need confirmation, and only
                                // when the option is on.
                                if (cmdSub == NorroVia.Models.ApplicationModel.CMD_SET_PRESET)
                                {
                                    if (app.Option.PresetSendConfirm)
                                    {
                                        switch (Policy)
                                        {
                                            case EPolicy.UNK:
                                                // The dialog blocks the calling thread while the
                                                // lock is held.
                                                if (System.Windows.MessageBox.Show("Confirm the sending of the Preset command?", ((System.Windows.Application.Current as App).svm.AppNameByVersion()), MessageBoxButton.YesNo, MessageBoxImage.Question)
                                                    == System.Windows.MessageBoxResult.No)
                                                {
                                                    Success = false;
                                                    // With a dynamic policy the refusal is remembered,
                                                    // so later preset commands are rejected without
                                                    // asking.
                                                    if (PolicyDynamic) Policy = EPolicy.NO;
                                                    return;
                                                }

                                                if (PolicyDynamic) Policy = EPolicy.YES;
                                                break;

                                            case EPolicy.NO:
                                                Success = false;
                                                return;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }

                // Held-back commands skip the limit check; RemoveFilter releases them.
                if (cmd != null && cmd.IsEmbedded && IsFiltered(cmd.EmbeddedSubnet, cmd.EmbeddedSlave))
                {
                    app.Log.Log("filtered command", KindStringPair.EKind.DEBUG);
                    filtered.Add(item);
                    return;
                }

                // A negative limit means unbounded; with Limit 3 and three items queued, a further
                // call adds nothing and sets Success false, at either end.
                if (Limit >= 0)
                {
                    if (this.Count < Limit)
                    {
                        if (atBeginning) this.AddFirst(item);
                        else this.AddLast(item);
                    }
                    else
                    {
                        Success = false;
                    }
                }
                else
                {
                    if (atBeginning) this.AddFirst(item);
                    else this.AddLast(item);
                }
            }
        }

        private bool IsFiltered(byte line, byte id)
        {
            // Contains matches a fresh instance through ObjectAddressModel's Equals.
            NorroVia.Models.ObjectAddressModel addr = new NorroVia.Models.ObjectAddressModel(line, id);

            if (filterList.Contains(addr)) return true;
            return false;
        }

        /// <summary>
        /// Only later commands for the pair are held back; ones already queued stay.
        /// </summary>
        public void AddFilter(byte line, byte id)
        {
            NorroVia.Models.ObjectAddressModel obj = new NorroVia.Models.ObjectAddressModel(line, id);

            if (!filterList.Contains(obj))  //if id not filtered yet then add it
                filterList.Add(obj);
        }

        public void RemoveFilter(byte line, byte id)
        {
            NorroVia.Models.ObjectAddressModel obj = new NorroVia.Models.ObjectAddressModel(line, id);

            if (filterList.Contains(obj))
            {
                filterList.Remove(obj);

                // Temporary collection for recollect filtered items
                var tempQueue = filtered.Where(x => (x as NorroVia.Models.CommandModel).EmbeddedSlave == obj.ID && (x as NorroVia.Models.CommandModel).EmbeddedSubnet == obj.Line);
                // The query is lazy, so it must be walked before RemoveAll removes its matches, or
                // nothing would be released. Released items go to the tail in arrival order,
                // without the limit, connection or confirmation checks.
                foreach (var c in tempQueue)
                    AddLast(c);                 // add filtered item to the queue

                filtered.RemoveAll(x => (x as NorroVia.Models.CommandModel).EmbeddedSlave == obj.ID && (x as NorroVia.Models.CommandModel).EmbeddedSubnet == obj.Line);
            }
        }

        #endregion
    }
}
