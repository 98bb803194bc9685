/*
 * Loads SRT subtitles from an asset file and reports which cues cover a given time in
 * milliseconds. SubtitleSource parses the whole file up front as UTF-8 with SrtParser and keeps
 * the items in memory. SubtitleEvent carries one cue's lines and bounds. SubtitleHandler declares
 * BeginUpdate, Update and EndUpdate hooks for a consumer to implement.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Util;
using SubtitlesParser.Classes;
using SubtitlesParser.Classes.Parsers;

namespace Ixtarex.Engine
{
    public abstract class SubtitleHandler
    {
        public abstract void BeginUpdate(long timestampMS);
        public abstract void Update(IEnumerable<SubtitleEvent> currentSubtitles, string sourceID);
        public abstract void EndUpdate();

        public abstract bool Enabled { get; set; }
    }

    public class SubtitleEvent
    {
        public IEnumerable<string> Lines { get; }
        public long BeginTimeMS { get; }
        public long EndTimeMS { get; }

        public SubtitleEvent(IEnumerable<string> lines, long beginMS, long endMS)
        {
            Lines = lines;
            BeginTimeMS = beginMS;
            EndTimeMS = endMS;
        }
    }

    public class SubtitleSource
    {
        private List<SubtitleItem> subtitleItems = null;
        private string filename = null;

        public string Filename { get { return filename; } }

        public SubtitleSource()
        {
        }

        public bool Init(string filePath)
        {
            // State is cleared first, so a failed Init leaves IsValid false and Filename null even
            // after an earlier successful load.
            subtitleItems = null;
            filename = null;

            if (string.IsNullOrEmpty(filePath))
                return false;

            if (!GlfStream.Exists(filePath))
                return false;

            try
            {
                using (var input = AssetStream.OpenRead(filePath, false))
                {
                    var parser = new SrtParser();
                    subtitleItems = parser.ParseStream(input, System.Text.Encoding.UTF8);
                }
            }
            catch (Exception e) when (ExceptionUtil.CanHandleException(e))
            {
                // Exceptions that ExceptionUtil.CanHandleException rejects propagate instead of
                // returning false.
                return false;
            }
            filename = filePath;
            return true;
        }

        public bool IsValid()
        {
            return subtitleItems != null;
        }

        /// <summary>
        /// Requires a successful Init, because subtitleItems is null otherwise. Both ends are
        /// inclusive: a cue from 1000 to 2500 matches at 1000 and at 2500. Overlapping cues are all
        /// returned in list order.
        /// </summary>
        public IEnumerable<SubtitleEvent> FindSubtitlesAt(long millisec)
        {
            List<SubtitleEvent> events = new List<SubtitleEvent>();

            foreach (var e in subtitleItems)
            {
                if (millisec >= e.StartTime && millisec <= e.EndTime)
                {
                    events.Add(new SubtitleEvent(e.Lines, e.StartTime, e.EndTime));
                }
            }
            return events;
        }
    }
}
