// Replacement for the HugsLib library mod: mod base class, controller and tick scheduling.
using System;
using System.Collections.Generic;
using System.Linq;
using HugsLib.Settings;
using Verse;

namespace HugsLib
{
    public abstract class ModBase
    {
        private ModSettingsPack settings;
        public abstract string ModIdentifier { get; }
        public ModSettingsPack Settings => settings ??= HugsLibController.SettingsManager.GetModSettings(ModIdentifier);
        public virtual void DefsLoaded()
        {
        }
        public virtual void SettingsChanged()
        {
        }
    }

    public class HugsLibController
    {
        public static ModSettingsManager SettingsManager = new ModSettingsManager();
        // A new game gets a new controller, so its tickers start empty.
        public static HugsLibController Instance = new HugsLibController();
        public DistributedTicker DistributedTicker = new DistributedTicker();
        public TickDelayScheduler TickDelayScheduler = new TickDelayScheduler();
        public void Tick()
        {
            DistributedTicker.Tick();
            TickDelayScheduler.Tick();
        }
    }

    public class TickDelayScheduler
    {
        private class Callback
        {
            public Action action;
            public int interval, due;
            public Thing owner;
            public bool repeat;
        }
        private readonly List<Callback> callbacks = new List<Callback>();

        public void ScheduleCallback(Action callback, int dueInTicks, Thing owner = null, bool repeat = false) =>
            callbacks.Add(new Callback { action = callback, interval = dueInTicks, due = Find.TicksGame + dueInTicks, owner = owner, repeat = repeat });

        // Calls back what is due; drops a callback whose owner is no longer spawned.
        public void Tick()
        {
            foreach (Callback c in callbacks.ToList())
            {
                if (c.owner != null && !c.owner.Spawned)
                {
                    callbacks.Remove(c);
                }
                else if (c.due <= Find.TicksGame)
                {
                    if (!c.repeat)
                    {
                        callbacks.Remove(c);
                    }
                    c.due = Find.TicksGame + c.interval;
                    c.action();
                }
            }
        }
    }

    public class DistributedTicker : TickDelayScheduler
    {
        /// <summary>
        /// Callbacks here are not spread out: each runs every tickInterval ticks counted from
        /// registration, whereas HugsLib's DistributedTicker spreads callbacks over the ticks of
        /// their interval.
        /// </summary>
        public void RegisterTickability(Action callback, int tickInterval, Thing owner) => ScheduleCallback(callback, tickInterval, owner, true);
    }
}
