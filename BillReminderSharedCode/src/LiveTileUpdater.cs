using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

namespace BillReminderSharedCode
{
    /// <summary>
    /// Run by the periodic background agent to refresh the application's primary tile from the
    /// stored reminders.
    /// </summary>
    public class LiveTileUpdater
    {
        /**********
        * Fields *
        **********/
        private string _periodicTaskName = "BillReminderPeriodicAgent";
        /// <summary>
        /// The task is looked up again on every call, so its presence reflects the current
        /// schedule.
        /// </summary>
        private PeriodicTask _periodicTask;
        private List<Reminder> _reminders = new List<Reminder>();

        /************
         * Methods  *
         ***********/
        public void UpdateLiveTile()
        {
            //only update the live tile if the periodic task is running on this background agent
            _periodicTask = ScheduledActionService.Find(_periodicTaskName) as PeriodicTask;
            // Only dates today or earlier are counted. Future bills never affect the tile.
            int numDue = 0;
            int numPastDue = 0;

            //only update the live tile if the periodicTask has been enqueued
            if (_periodicTask != null)
            {
                //check if the user wants to update their phone's live tile
                bool updateLiveTile;
                // A missing setting is treated like an unchecked box, and the tile is left
                // untouched.
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("LiveTileCheckBoxSetting", out updateLiveTile))
                {
                    if (updateLiveTile)
                    {
                        //get first live tile, the main one (the correct way)
                        ShellTile tile = ShellTile.ActiveTiles.First();
                        _reminders = Reminder.GetReminders();
                        foreach (Reminder reminder in _reminders)
                        {
                            //is the bill due today
                            if (reminder.NextOccurrence.Value.Date == DateTime.Now.Date)
                            {
                                numDue++;
                            }
                            //is the bill past due today
                            else if (reminder.NextOccurrence.Value.Date < DateTime.Now.Date)
                            {
                                numPastDue++;
                            }
                        }

                        //update the main live tile of this phone, if it exists
                        if (tile != null)
                        {
                            // Past-due bills take precedence. When any exist, the count and red
                            // background show them alone, and bills due today are not shown.
                            StandardTileData tileData;
                            int num = 0;
                            // The back title records when the agent last refreshed, in the phone's
                            // short time format.
                            string backTitle = string.Format("As of {0}", DateTime.Now.ToShortTimeString());
                            string backTileImage = "";
                            string backContent = "";
                            //if any bills are past due
                            if (numPastDue > 0)
                            {
                                num = numPastDue;
                                backTileImage = "/Images/RedTileBackground.png";
                                if (numPastDue == 1)
                                {
                                    backContent = "1 bill\npast due";
                                }
                                else
                                {
                                    backContent = string.Format("{0} bills\npast due", numPastDue);
                                }
                            }
                            //if any bills are due today
                            else if (numDue > 0)
                            {
                                num = numDue;
                                backTileImage = "/Images/YellowTileBackground.png";
                                if (numDue == 1)
                                {
                                    backContent = "1 bill\ndue today";
                                }
                                else
                                {
                                    backContent = string.Format("{0} bills\ndue today", numDue);
                                }
                            }
                            //no bills past due or due today
                            else
                            {
                                num = 0;
                                backTileImage = "/Images/GreenTileBackground.png";
                                backContent = "No bills\ndue today";
                            }

                            //update the live tile with all relevent data
                            tileData = new StandardTileData
                            {
                                Count = num,
                                BackTitle = backTitle,
                                BackBackgroundImage = new Uri(backTileImage, UriKind.Relative),
                                BackContent = backContent
                            };
                            tile.Update(tileData);
                        }
                    }
                }
            }
            //periodicTask has expired, remove text from  live tile
            else
            {
                // Without a scheduled task, the count and back text are blanked, so the tile does
                // not keep showing stale numbers.
                ShellTile tile = ShellTile.ActiveTiles.First();
                if (tile != null)
                {
                    StandardTileData tileData = new StandardTileData
                                    {
                                        Count = 0,
                                        BackTitle = "",
                                        BackBackgroundImage = new Uri("", UriKind.Relative),
                                        BackContent = ""
                                    };
                    tile.Update(tileData);
                }
            }
        }
    }
}
