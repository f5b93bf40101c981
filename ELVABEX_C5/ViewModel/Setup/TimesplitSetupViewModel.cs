/*
 * Backs the setup screen for a shop's time structure. Seasons (TimeSplit) hold week splits, which
 * hold day splits, and day groups (DayGroup) label day splits through their GroupID. All data
 * lives in the current shop, read from Settings on each access, and every edit goes straight into
 * its collections; most structural edits are followed by CurShop.InitData. Selection cascades
 * downward: choosing a season picks its first week split, which picks its first day split, and
 * each removal resets the selection to a surviving item. Week splits share out the seven week-day
 * flags, so moving a day onto one split clears it in another.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Model;

namespace SelneTra.ViewModel.Setup
{
    public class TimesplitSetupViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the TimesplitSetupViewModel class.
        /// </summary>
        public TimesplitSetupViewModel()
        {
            // Runs at construction, so Settings must already hold a current shop, since CurShop is
            // dereferenced at once. Init can be called again to reset the selection to the first
            // season and the first group.
            Init();
        }

        public void Init()
        {

            // Setting SelectedTime cascades through SelectedWeek to SelectedDay, so this one
            // assignment also selects the first week split and the first day split. On an empty
            // collection the selection becomes null and the cascade stops.
            SelectedTime = CurShop.TimeCollection.FirstOrDefault();
            SelectedGroupItem = CurShop.GroupCollection.FirstOrDefault();
        }

        /// <summary>
        /// Backing fields for the three preset combo boxes; DayComboIndex also picks the preset
        /// that ApplyDaySplits builds.
        /// </summary>
        int yearComboIndex, weekComboIndex, dayComboIndex;
        public int YearComboIndex
        {
            get
            {
                return yearComboIndex;
            }
            set
            {
                yearComboIndex = value;
                RaisePropertyChanged("YearComboIndex");
            }
        }

        public int WeekComboIndex
        {
            get
            {
                return weekComboIndex;
            }
            set
            {
                weekComboIndex = value;
                RaisePropertyChanged("WeekComboIndex");
            }
        }

        public int DayComboIndex
        {
            get
            {
                return dayComboIndex;
            }
            set
            {
                dayComboIndex = value;
                RaisePropertyChanged("DayComboIndex");
            }
        }

        /// <summary>
        /// Steps a combo index by one for the given key. "Up" moves to the previous entry (index
        /// minus one) and "Down" to the next. The value is stored without a range check, and
        /// unknown keys do nothing. Each read of this property returns a new command instance, as
        /// with every command property here.
        /// </summary>
        public RelayCommand<string> ComboCmd
        {
            get
            {
                return new RelayCommand<string>((s) =>
                {
                    switch (s)
                    {
                        case "YearUp":
                            YearComboIndex--;
                            break;

                        case "YearDown":
                            YearComboIndex++;
                            break;

                        case "WeekUp":
                            WeekComboIndex--;
                            break;

                        case "WeekDown":
                            WeekComboIndex++;
                            break;

                        case "DayUp":
                            DayComboIndex--;
                            break;

                        case "DayDown":
                            DayComboIndex++;
                            break;

                        default:
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Adds a season named New Season and selects it. LastOrDefault finds the new item because
        /// Add appends it, and the selection cascade then picks its first week split, if it has
        /// any.
        /// </summary>
        public RelayCommand AddSeason
        {
            get
            {
                return new RelayCommand(() =>
                {
                    CurShop.TimeCollection.Add(new TimeSplit()
                    {
                        Name = "New Season",
                    });

                    SelectedTime = CurShop.TimeCollection.LastOrDefault();
                });
            }
        }

        public RelayCommand RemoveSeason
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Keeps at least one season, so with a single season nothing is removed.
                    // InitData runs after the removal, and then the first remaining season is
                    // selected.
                    if (SelectedTime != null && CurShop.TimeCollection.Count > 1)
                    {
                        CurShop.TimeCollection.Remove(SelectedTime);
                        CurShop.InitData();

                        SelectedTime = CurShop.TimeCollection.FirstOrDefault();
                    }
                });
            }
        }

        public RelayCommand AddWeek
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (SelectedTime != null)
                    {

                        // When only one week split exists, the existing split keeps positions 1 to
                        // 5 and a new Weekend split takes positions 0 and 6. Each of the seven day
                        // flags therefore stays set in exactly one split. The existing split keeps
                        // its name.
                        if (SelectedTime.WeekCollection.Count == 1)
                        {
                            SelectedTime.WeekCollection[0].WeekDays = new ObservableCollection<bool> { false, true, true, true, true, true, false };
                            SelectedTime.WeekCollection.Add(new WeekSplit()
                            {
                                Name = "Weekend",
                                WeekDays = new ObservableCollection<bool> { true, false, false, false, false, false, true }
                            });
                        }
                        else
                        {
                            // Further splits start with no days set, and the number counts the new
                            // split: with two splits it is named Week Split 3. Days are then moved
                            // onto it through CheckItOut.
                            SelectedTime.WeekCollection.Add(new WeekSplit()
                            {
                                Name = "Week Split " + (SelectedTime.WeekCollection.Count + 1),
                                WeekDays = new ObservableCollection<bool> { false, false, false, false, false, false, false }
                            });
                        }

                        CurShop.InitData();
                        // Selects the split just added, which in turn selects its first day split.
                        SelectedWeek = SelectedTime.WeekCollection.LastOrDefault();
                    }
                });
            }
        }

        public RelayCommand RemoveWeek
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // At least one week split must stay. Before removal, each day flag set on the
                    // removed split is handed to another split so that no day loses its owner. The
                    // flags go to the second split when the first is removed, and otherwise to the
                    // first. For example, removing the first of two splits that holds positions 0
                    // and 6 sets 0 and 6 on the second.
                    if (SelectedTime != null && SelectedWeek != null && (SelectedTime.WeekCollection.Count > 1))
                    {
                        for (int i = 0; i < SelectedWeek.WeekDays.Count; i++)
                        {
                            if (SelectedWeek.WeekDays[i])
                            {
                                if (SelectedTime.WeekCollection.IndexOf(SelectedWeek) == 0)
                                {
                                    SelectedTime.WeekCollection[1].WeekDays[i] = true;
                                }
                                else
                                {
                                    SelectedTime.WeekCollection[0].WeekDays[i] = true;
                                }
                            }
                        }

                        // The removal comes after the loop because the loop uses IndexOf on this
                        // split to choose where its days go.
                        SelectedTime.WeekCollection.Remove(SelectedWeek);
                        CurShop.InitData();

                        SelectedWeek = SelectedTime.WeekCollection.FirstOrDefault();
                    }
                });
            }
        }

        public RelayCommand AddDay
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Appends a day split with default values, refreshes the shop data and selects
                    // the new split.
                    if (SelectedWeek != null)
                    {
                        SelectedWeek.DayCollection.Add(new DaySplit());
                        CurShop.InitData();

                        SelectedDay = SelectedWeek.DayCollection.LastOrDefault();
                    }
                });
            }
        }

        public RelayCommand RemoveDay
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Keeps at least one day split per week split; after the removal the first
                    // remaining one is selected.
                    if (SelectedDay != null && SelectedWeek != null && selectedWeek.DayCollection.Count > 1)
                    {
                        SelectedWeek.DayCollection.Remove(SelectedDay);
                        CurShop.InitData();

                        SelectedDay = SelectedWeek.DayCollection.FirstOrDefault();
                    }
                });
            }
        }

        /// <summary>
        /// Replaces the day splits of the given week split with a preset chosen by DayComboIndex.
        /// Index 0 gives one default split. Index 1 gives Day from 7:00 and Night from 19:00. Index
        /// 2 gives Morning 7:00, Noon 12:00 and Night 19:00. Index 3 gives the same plus Afternoon
        /// at 16:00. Any other index leaves the new collection empty. A parameter that is not a
        /// WeekSplit is ignored, and exceptions are logged rather than rethrown.
        /// </summary>
        public RelayCommand<object> ApplyDaySplits
        {
            get
            {
                return new RelayCommand<object>((o) =>
                {
                    try
                    {
                        if ((o) is WeekSplit)
                        {
                            ((o) as WeekSplit).DayCollection = new ObservableCollection<DaySplit>();

                            switch (DayComboIndex)
                            {
                                case 0: //None
                                    ((o) as WeekSplit).DayCollection.Add(new DaySplit());
                                    break;

                                case 1: //Day/Night
                                    ((o) as WeekSplit).DayCollection.Add(new DaySplit()
                                    {
                                        Name = "Day",
                                        StartTime = new TimeSpan(7, 0, 0),
                                    });

                                    ((o) as WeekSplit).DayCollection.Add(new DaySplit()
                                    {
                                        Name = "Night",
                                        StartTime = new TimeSpan(19, 0, 0),
                                    });
                                    break;

                                case 2:
                                    ((o) as WeekSplit).DayCollection.Add(new DaySplit()
                                    {
                                        Name = "Morning",
                                        StartTime = new TimeSpan(7, 0, 0),
                                    });

                                    ((o) as WeekSplit).DayCollection.Add(new DaySplit()
                                    {
                                        Name = "Noon",
                                        StartTime = new TimeSpan(12, 0, 0),
                                    });

                                    ((o) as WeekSplit).DayCollection.Add(new DaySplit()
                                    {
                                        Name = "Night",
                                        StartTime = new TimeSpan(19, 0, 0),
                                    });
                                    break;


                                case 3:
                                    ((o) as WeekSplit).DayCollection.Add(new DaySplit()
                                    {
                                        Name = "Morning",
                                        StartTime = new TimeSpan(7, 0, 0),
                                    });

                                    ((o) as WeekSplit).DayCollection.Add(new DaySplit()
                                    {
                                        Name = "Noon",
                                        StartTime = new TimeSpan(12, 0, 0),
                                    });

                                    ((o) as WeekSplit).DayCollection.Add(new DaySplit()
                                    {
                                        Name = "Afternoon ",
                                        StartTime = new TimeSpan(16, 0, 0),
                                    });

                                    ((o) as WeekSplit).DayCollection.Add(new DaySplit()
                                    {
                                        Name = "Night",
                                        StartTime = new TimeSpan(19, 0, 0),
                                    });
                                    break;

                                default:
                                    break;
                            }

                            CurShop.InitData();
                            // The first day split is taken from SelectedWeek, not from the passed
                            // split.
                            SelectedDay = SelectedWeek.DayCollection.FirstOrDefault();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.ErrorLog.Instance.Log("TimesplitSetupViewModel ApplyDaySplits: " + ex, false);
                    }
                });
            }
        }

        /// <summary>
        /// Assign the given day splits to the selected group
        /// </summary>
        public RelayCommand<IList> AddToGroup
        {
            get
            {
                return new RelayCommand<IList>((list) =>
                {
                    // Sets each passed item's GroupID to the selected group's ID. Every element
                    // must be a DaySplit, because the cast throws on any other type. That
                    // exception is logged, and items already handled keep their new group.
                    // RefreshGroup is raised afterwards either way, so bindings on it re-read.
                    if (list != null && SelectedGroupItem != null)
                    {
                        try
                        {
                            foreach (DaySplit item in list.Cast<DaySplit>())
                            {
                                item.GroupID = SelectedGroupItem.ID;

                                // Raised once per item so that views bound to the selected group
                                // re-evaluate.
                                RaisePropertyChanged("SelectedGroupItem");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHandler.ErrorLog.Instance.Log("TimesplitSetupViewModel AddToGroup: " + ex, false);
                        }

                        RaisePropertyChanged("RefreshGroup");
                    }
                });
            }
        }

        /// <summary>
        /// Remove the given day splits from their group
        /// </summary>
        public RelayCommand<IList> RemoveFromGroup
        {
            get
            {
                return new RelayCommand<IList>((list) =>
                {
                    // Clears GroupID on each passed day split. A selected group is still required,
                    // though its ID is not used. ToList copies the items first, so the loop walks
                    // a snapshot rather than the passed list.
                    if (list != null && SelectedGroupItem != null)
                    {
                        try
                        {
                            foreach (DaySplit item in list.Cast<DaySplit>().ToList())
                            {
                                item.GroupID = null;

                                RaisePropertyChanged("SelectedGroupItem");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHandler.ErrorLog.Instance.Log("TimesplitSetupViewModel RemoveFromGroup: " + ex, false);
                        }

                        RaisePropertyChanged("RefreshGroup");
                    }
                });
            }
        }

        /// <summary>
        /// Setting a season selects its first week split, and through that its first day split,
        /// before the change is announced. A null value leaves the week and day selection as they
        /// were.
        /// </summary>
        public TimeSplit SelectedTime
        {
            get
            {
                return selectedTime;
            }
            set
            {
                selectedTime = value;

                if (value != null)
                {
                    SelectedWeek = value.WeekCollection.FirstOrDefault();
                }

                RaisePropertyChanged("SelectedTime");
            }
        }
        TimeSplit selectedTime;

        /// <summary>
        /// The same cascade one level down: a new week split selects its first day split, and null
        /// leaves SelectedDay unchanged.
        /// </summary>
        public WeekSplit SelectedWeek
        {
            get
            {
                return selectedWeek;
            }
            set
            {
                selectedWeek = value;

                if (value != null)
                {
                    SelectedDay = value.DayCollection.FirstOrDefault();
                }

                RaisePropertyChanged("SelectedWeek");
            }
        }
        WeekSplit selectedWeek;

        public DaySplit SelectedDay
        {
            get
            {
                return selectedDay;
            }
            set
            {
                selectedDay = value;
                RaisePropertyChanged("SelectedDay");
            }
        }
        DaySplit selectedDay;

        /// <summary>
        /// Toggles one week day for the selected week split while keeping each day in a single
        /// split; str is the day index as text, 0 to 6 for the seven flags. A set day moves to
        /// another split: to the second if the selected split is first, otherwise to the first. An
        /// unset day is taken from the first split that has it and set on the selected split. With
        /// a single week split nothing changes. Unparsable text or an index past the flags throws
        /// and is logged.
        /// </summary>
        public RelayCommand<string> CheckItOut
        {
            get
            {
                return new RelayCommand<string>((str) =>
                {
                    try
                    {
                        int index = int.Parse(str);

                        if (SelectedTime != null && SelectedWeek != null && index > -1 && SelectedTime.WeekCollection.Count > 1)
                        {
                            if (SelectedWeek.WeekDays[index])
                            {
                                if (SelectedTime.WeekCollection.IndexOf(SelectedWeek) == 0)
                                {
                                    // The other split receives true here, because this branch runs
                                    // only while the selected flag is set. The selected flag is
                                    // cleared only after the copy.
                                    SelectedTime.WeekCollection[1].WeekDays[index] = SelectedWeek.WeekDays[index];
                                    SelectedWeek.WeekDays[index] = !SelectedWeek.WeekDays[index];
                                }
                                else
                                {
                                    SelectedTime.WeekCollection[0].WeekDays[index] = SelectedWeek.WeekDays[index];
                                    SelectedWeek.WeekDays[index] = !SelectedWeek.WeekDays[index];
                                }
                            }
                            else
                            {
                                // If no split holds this day, nothing changes.
                                var w = SelectedTime.WeekCollection.FirstOrDefault(week => week.WeekDays[index]);

                                if (w != null)
                                {
                                    w.WeekDays[index] = false;
                                    SelectedWeek.WeekDays[index] = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.ErrorLog.Instance.Log("TimesplitSetupViewModel CheckItOut: " + ex, false);
                    }
                });
            }
        }

        public RelayCommand CreateGroup
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A new DayGroup is appended and selected before InitData runs; any
                        // failure is logged.
                        DayGroup group = new DayGroup();

                        CurShop.GroupCollection.Add(group);
                        SelectedGroupItem = group;

                        CurShop.InitData();
                    }
                    catch (Exception ex)
                    {
                        LogHandler.ErrorLog.Instance.Log("TimesplitSetupViewModel CreateGroup: " + ex, false);
                    }
                });
            }
        }

        public RelayCommand<object> RemoveGroup
        {
            get
            {
                return new RelayCommand<object>((o) =>
                {
                    try
                    {
                        if (((o) is DayGroup))
                        {
                            // Deletes the group, then clears GroupID on every day split of every
                            // week split of every season that pointed at it. Afterwards the first
                            // remaining group is selected, or null when none remain.
                            CurShop.GroupCollection.Remove(((o) as DayGroup));

                            //clear the removed group from all day splits//
                            foreach (TimeSplit t in CurShop.TimeCollection)
                            {
                                foreach (WeekSplit w in t.WeekCollection)
                                {
                                    foreach (DaySplit d in w.DayCollection)
                                    {
                                        if (d.GroupID.Equals(((o) as DayGroup).ID))
                                        {
                                            d.GroupID = null;
                                        }
                                    }
                                }
                            }

                            SelectedGroupItem = CurShop.GroupCollection.FirstOrDefault();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.ErrorLog.Instance.Log("TimesplitSetupViewModel RemoveGroup: " + ex, false);
                    }
                });
            }
        }

        public DayGroup SelectedGroupItem
        {
            get
            {
                return selectedGroupItem;
            }
            set
            {
                selectedGroupItem = value;
                RaisePropertyChanged("SelectedGroupItem");
            }
        }
        DayGroup selectedGroupItem;

        public RelayCommand PrevGroup
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Moves the group selection back by one and wraps from the first group to
                        // the last; with nothing selected it picks the first group. For example,
                        // with three groups and index 0 selected, index 2 is chosen.
                        if (SelectedGroupItem == null)
                        {
                            SelectedGroupItem = CurShop.GroupCollection.FirstOrDefault();
                        }
                        else
                        if (CurShop.GroupCollection.IndexOf(SelectedGroupItem) == 0)
                        {
                            SelectedGroupItem = CurShop.GroupCollection.Last();
                        }
                        else
                        {
                            SelectedGroupItem = CurShop.GroupCollection[(CurShop.GroupCollection.IndexOf(SelectedGroupItem) - 1)];
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.ErrorLog.Instance.Log("TimesplitSetupViewModel PrevGroup: " + ex, false);
                    }
                });
            }
        }

        public RelayCommand NextGroup
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        if (SelectedGroupItem == null)
                        {
                            SelectedGroupItem = CurShop.GroupCollection.FirstOrDefault();
                        }
                        else
                        {
                            // Wraps with modulo: with three groups, index 2 gives (2+1) % 3 = 0. A
                            // selected group no longer in the collection gives IndexOf -1, so
                            // (-1+1) % n selects the first group. With no groups, the modulo by
                            // zero throws and is logged.
                            SelectedGroupItem = CurShop.GroupCollection[((CurShop.GroupCollection.IndexOf(SelectedGroupItem) + 1) % CurShop.GroupCollection.Count)];
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.ErrorLog.Instance.Log("TimesplitSetupViewModel NextGroup: " + ex, false);
                    }
                });
            }
        }

        //Date Change
        public RelayCommand<object> MonthUp
        {
            get
            {
                // Moves a season's start date one month forward. AddMonths keeps the day where it
                // can and otherwise clamps to the month's last day: 31 January becomes 28 or 29
                // February, and moving back again does not restore the 31st.
                return new RelayCommand<object>((o) =>
                {
                    if ((o) is TimeSplit)
                    {
                        ((o) as TimeSplit).StartDate = ((o) as TimeSplit).StartDate.AddMonths(1);
                    }
                });
            }
        }

        public RelayCommand<object> MonthDown
        {
            get
            {
                return new RelayCommand<object>((o) =>
                {
                    if ((o) is TimeSplit)
                    {
                        ((o) as TimeSplit).StartDate = ((o) as TimeSplit).StartDate.AddMonths(-1);
                    }
                });
            }
        }

        public RelayCommand<object> DayUp
        {
            get
            {
                // Moves a season's start date by one calendar day, and the month and year roll
                // over: 31 December becomes 1 January.
                return new RelayCommand<object>((o) =>
                {
                    if ((o) is TimeSplit)
                    {
                        ((o) as TimeSplit).StartDate = ((o) as TimeSplit).StartDate.AddDays(1);
                    }
                });
            }
        }

        public RelayCommand<object> DayDown
        {
            get
            {
                return new RelayCommand<object>((o) =>
                {
                    if ((o) is TimeSplit)
                    {
                        ((o) as TimeSplit).StartDate = ((o) as TimeSplit).StartDate.AddDays(-1);
                    }
                });
            }
        }

        //Time Change
        public RelayCommand<object> HourUp
        {
            get
            {
                // Adds an hour to a day split's start time, rebuilding the span from hours and
                // minutes so the seconds drop to zero. Hours is the time-of-day part, so 23:15
                // becomes TimeSpan(24, 15, 0), which is one day and 0:15.
                return new RelayCommand<object>((o) =>
                {
                    if ((o) is DaySplit)
                    { 
                        ((o) as DaySplit).StartTime = new TimeSpan(((o) as DaySplit).StartTime.Hours + 1, ((o) as DaySplit).StartTime.Minutes, 0);
                    }
                });
            }
        }

        public RelayCommand<object> HourDown
        {
            get
            {
                // TimeSpan accepts a negative hour, so 0:30 gives TimeSpan(-1, 30, 0), a span of
                // minus 30 minutes.
                return new RelayCommand<object>((o) =>
                {
                    if ((o) is DaySplit)
                    {
                        ((o) as DaySplit).StartTime = new TimeSpan(((o) as DaySplit).StartTime.Hours - 1, ((o) as DaySplit).StartTime.Minutes, 0);
                    }
                });
            }
        }

        public RelayCommand<object> MinUp
        {
            get
            {
                // Minutes carry into hours through the TimeSpan constructor: 7:59 gives
                // TimeSpan(7, 60, 0), which is 8:00.
                return new RelayCommand<object>((o) =>
                {
                    if ((o) is DaySplit)
                    {
                        ((o) as DaySplit).StartTime = new TimeSpan(((o) as DaySplit).StartTime.Hours, ((o) as DaySplit).StartTime.Minutes + 1, 0);
                    }
                });
            }
        }

        public RelayCommand<object> MinDown
        {
            get
            {
                // Minutes borrow from hours the same way: 7:00 gives TimeSpan(7, -1, 0), which is
                // 6:59.
                return new RelayCommand<object>((o) =>
                {
                    if ((o) is DaySplit)
                    {
                        ((o) as DaySplit).StartTime = new TimeSpan(((o) as DaySplit).StartTime.Hours, ((o) as DaySplit).StartTime.Minutes - 1, 0);
                    }
                });
            }
        }

        /// <summary>
        /// Read from Settings on every access, so commands always act on whichever shop is current
        /// at that moment.
        /// </summary>
        public Shop CurShop => Settings.Instance.CurrentShop;

        /// <summary>
        /// Raises a change for RefreshGroup without altering it, so bindings on that property
        /// re-read. This class never assigns the property's own value.
        /// </summary>
        public RelayCommand RefreshGroups
        {
            get
            {
                return new RelayCommand(() =>
                {
                    RaisePropertyChanged("RefreshGroup");
                });
            }
        }

        public bool RefreshGroup { get; set; }
    }
}
