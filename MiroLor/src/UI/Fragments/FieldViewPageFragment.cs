/*
 * Builds one page of the form editor. The page is a list of the sections and field positions of
 * one tab, taken from the first data layout of the hosting FormEditorActivity's form template.
 * Position picks the tab and ListId becomes the list's view id; both, with VisiblePosition, are
 * saved to and restored from the instance-state bundle. OnCreateView flattens the tab into a
 * single item list for FieldViewPageAdapter. The list is wrapped in a FieldViewUnderLay so a tap
 * outside the focused field drops its focus.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Client.Core;
using Client.Core.BusinessLayer;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Activities;
using MiroLor.UI.Adapters;
using System.Collections.Generic;

namespace MiroLor.UI.Fragments
{
    public class FieldViewPageFragment : Fragment, ILockable
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // On first creation the properties keep whatever values the creator assigned before
            // the fragment was attached.
            if (savedInstanceState != null)
            {
                var s = savedInstanceState;
                ListId = s.GetInt("ListId");
                Position = s.GetInt("Position");
                VisiblePosition = s.GetInt("VisiblePosition");
            }
        }

        public int ListId { get; set; }
        public int Position { get; set; }
        public int VisiblePosition { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Forces a full garbage collection every time the page view is built.
            System.GC.Collect();
            var lowerLayout = new FieldViewUnderLay(Activity);
            var list = new ListView(Activity);
            list.Id = ListId;
            list.SetPadding(2, 2, 0, 0);

            list.Divider = null;
            list.DividerHeight = 2;

            // The activity must be a FormEditorActivity; Position indexes the tabs of the first
            // data layout.
            var dataDef = ((FormEditorActivity)Activity).Form.Template.DataLayoutVMs[0].DataLayoutTabVMs[this.Position];

            // For example, a section holding one text field and one table with RowCount 2 gives
            // seven items: section, text position, margin, table position, row 0, row 1, margin.
            List<DataLayoutPositionOrSection> dataHolder = new List<DataLayoutPositionOrSection>();
            for (int i = 0; i < dataDef.DataLayoutSections.Count; i++)
            {
                // A section header item carries the section and a null Position.
                dataHolder.Add(new DataLayoutPositionOrSection { Section = dataDef.DataLayoutSections[i], Position = null });
                for (int j = 0; j < dataDef.DataLayoutSections[i].DataLayoutPositions.Count; j++)
                {
                    if (dataDef.DataLayoutSections[i].DataLayoutPositions[j].Field.Type != FieldType.Table)
                    {
                        dataHolder.Add(new DataLayoutPositionOrSection
                        {
                            Position = dataDef.DataLayoutSections[i].DataLayoutPositions[j],
                            Section = null,
                            ParentSection = dataDef.DataLayoutSections[i]
                        });
                    }
                    else
                    {
                        // A table position adds one item for itself plus one item per row,
                        // numbered from 0 to RowCount - 1. For example, RowCount 3 gives 4 items.
                        dataHolder.Add(new DataLayoutPositionOrSection {
                            Position = dataDef.DataLayoutSections[i].DataLayoutPositions[j],
                            Section = null,
                            ParentSection = dataDef.DataLayoutSections[i],
                        });

                        int rows = 0;
                        while (rows < dataDef.DataLayoutSections[i].DataLayoutPositions[j].Field.RowCount)
                        {
                            dataHolder.Add(new DataLayoutPositionOrSection
                            {
                                Position = dataDef.DataLayoutSections[i].DataLayoutPositions[j],
                                Section = null,
                                ParentSection = dataDef.DataLayoutSections[i],
                                RowNumber = rows
                            });

                            rows++;
                        }
                    }

                    // A margin item follows every position, table or not.
                    dataHolder.Add(new DataLayoutPositionOrSection { Position = null, Section = null, isMargin = true });
                }
            }

            // The adapter receives the list itself as well as the flattened items.
            list.Adapter = new FieldViewPageAdapter(list, this.Activity, 0, dataHolder);


            lowerLayout.AddView(list, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            return lowerLayout;
        }

        /// <summary>
        /// Locking has no effect on this page.
        /// </summary>
        public void Lock(bool locked)
        {

        }

        /// <summary>
        /// Saves the same three keys that OnCreate reads back.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutInt("ListId", ListId);
            outState.PutInt("Position", Position);
            outState.PutInt("VisiblePosition", VisiblePosition);
        }
    }
}
