/*
 * Turns a managed exception into parallel arrays of native instruction addresses and stack-trace
 * text lines, then passes them to MainLoop.AbortWithObjectiveC. The constructor looks up
 * non-public StackFrame and StackTrace members by reflection and logs through NativeDebug if any
 * is missing; in that case AbortWithAppleCrashReport returns without acting. Inner exceptions are
 * walked first, so both lists run from innermost to outermost, with a separator entry between an
 * inner exception and its outer one. The lists are padded to equal length, and the text is packed
 * into one zero-terminated UTF-8 buffer indexed by a table of byte offsets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Ixtarex.Engine
{
    internal class XamarinAppleStackTraceHandler
    {
        private System.Reflection.MethodInfo getMethodAddressFn;
        private System.Reflection.FieldInfo capturedTraceField;
        private System.Reflection.FieldInfo framesField;
        
        /// <summary>
        /// Zero address used for padding rows and separator rows that have no frame.
        /// </summary>
        private readonly IntPtr EMPTY_LINE_PTR = IntPtr.Zero;
        
        // ——————————————————————————————————————————————————————

        internal XamarinAppleStackTraceHandler()
        {
            this.getMethodAddressFn = typeof(StackFrame).GetMethod(
                "GetMethodAddress", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (this.getMethodAddressFn == null) 
            {
                NativeDebug.Log("XamarinAppleStackTraceHandler.cs Error looking up StackFrame.GetMethodAddress method");
            }
            this.capturedTraceField = typeof(StackTrace).GetField(
                "captured_traces", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            this.framesField = typeof(StackTrace).GetField(
                "frames", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            
            if (this.capturedTraceField == null || this.framesField == null) 
            {
                NativeDebug.Log("XamarinAppleStackTraceHandler.cs Error looking up one of StackTrace's internal fields");
            }
        }
        
        // ——————————————————————————————————————————————————————
        
        internal unsafe void AbortWithAppleCrashReport(Exception ex) 
        {
            // Without all three reflected members no addresses can be read, so nothing is aborted.
            if (getMethodAddressFn == null || capturedTraceField == null || framesField == null)
            {
                return;
            }
            var instructionPointers = this.GetInstructionPointers(ex);
            // RemoveEmptyEntries drops blank lines, so line and address counts can differ.
            var stackLines = this.GetStackTraceString(ex).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // With 5 addresses and 3 lines, two "---" lines are added. With 3 addresses and 5
            // lines, two zero addresses are added. Either way, index i names the same row in both
            // arrays.
            while (instructionPointers.Count > stackLines.Count) 
            {
                stackLines.Add("---");
            }
            
            while (stackLines.Count > instructionPointers.Count) 
            {
                instructionPointers.Add(this.EMPTY_LINE_PTR);
            }
            
            IntPtr[] linePointers = instructionPointers.ToArray();
            string[] lines = stackLines.ToArray();

            var rawStringBytes = new List<byte>();
            var lineOffsets = new List<IntPtr>();

            // Each start offset is recorded before the line's bytes, and a zero byte ends every
            // line. Lines "ab" and "c" give bytes a b 0 c 0 and offsets 0 and 3.
            foreach (var line in lines) 
            {
                var encodedBytes = Encoding.UTF8.GetBytes(line);
                lineOffsets.Add((IntPtr) rawStringBytes.Count);

                rawStringBytes.AddRange(encodedBytes);
                rawStringBytes.Add(0);
            }
            
            var rawStringsBuffer = rawStringBytes.ToArray();
            var lineOffsetsBuffer = lineOffsets.ToArray();

            // The arrays are pinned only while AbortWithObjectiveC runs, so the pointers are valid
            // only during that call.
            fixed (byte* rawStringsPtr = rawStringsBuffer) 
            {
                fixed (IntPtr* lineOffsetsPtr = lineOffsetsBuffer) 
                {
                    fixed (IntPtr* instructionPointersPtr = linePointers) 
                    {
                        MainLoop.AbortWithObjectiveC(
                            ex.ToString(),
                            ex.StackTrace,
                            (IntPtr) instructionPointersPtr,
                            (IntPtr) rawStringsPtr,
                            (IntPtr) lineOffsetsPtr,
                            linePointers.Length);
                    }
                }
            }
        }
        
        // ——————————————————————————————————————————————————————

        private string GetStackTraceString(Exception e) 
        {
            // Recursion emits the innermost trace first. Each part is forced to end in a newline
            // so the separator and the next trace start on fresh lines.
            var str = "";
            if (e.InnerException != null) {
                str += this.GetStackTraceString(e.InnerException);
                if (!str.EndsWith(Environment.NewLine)) 
                {
                    str += Environment.NewLine;
                }
                // This separator line lines up with the zero address that GetInstructionPointers
                // adds after inner pointers.
                str += " --- End of inner exception stack trace ---" + Environment.NewLine;
            }
            str += new StackTrace(e).ToString();
            if (!str.EndsWith(Environment.NewLine))
            {
                str += Environment.NewLine;
            }
            return str;
        }
        
        private List<IntPtr> GetInstructionPointers(Exception ex) 
        {
            var linePointers = new List<IntPtr>();

            // Inner pointers are added first. A zero separator always follows, matching the
            // separator line in the text.
            if (ex.InnerException != null) 
            {
                var innerPointers = this.GetInstructionPointers(ex.InnerException);
                linePointers.AddRange(innerPointers);
                linePointers.Add(this.EMPTY_LINE_PTR);
            }

            // Null entries from GetStackFrames mark boundaries between captured traces and become
            // zero addresses.
            foreach (var frame in this.GetStackFrames(ex)) 
            {
                if (frame == null) 
                {
                    linePointers.Add(this.EMPTY_LINE_PTR);
                    continue;
                }
                // Method start plus native offset gives the instruction address; 0x1000 plus 0x24
                // gives 0x1024.
                var methodAddress = (long) this.getMethodAddressFn.Invoke(frame, null);
                var nativeOffset = frame.GetNativeOffset();
                linePointers.Add((IntPtr) (methodAddress + nativeOffset));
            }
            return linePointers;
        }
        
        private List<StackFrame> GetStackFrames(Exception ex) 
        {
            return this.GetStackFramesFromTrace(new StackTrace(ex));
        }

        private List<StackFrame> GetStackFramesFromTrace(StackTrace st) 
        {
            var frames = new List<StackFrame>();

            // Captured traces are read only when the private frames array and GetFrames report the
            // same count, a missing array counting as zero.
            var frameArray = this.framesField.GetValue(st) as StackFrame[];
            var frameCount = frameArray == null ? 0 : frameArray.Length;
            var frames1 = st.GetFrames();
            var frameCount1 = frames1 != null ? frames1.Length : 0;
            if (frameCount == frameCount1) 
            {
                var capturedTraces = this.capturedTraceField.GetValue(st) as StackTrace[];
                if (capturedTraces != null) 
                {
                    foreach (var capturedTrace in capturedTraces) 
                    {
                        if (capturedTrace != null) 
                        {
                            // Each captured trace's frames come before this trace's own, with a
                            // null after every non-empty one as a boundary.
                            var subFrames = this.GetStackFramesFromTrace(capturedTrace);
                            frames.AddRange(subFrames);
                            if (subFrames.Count > 0) 
                            {
                                frames.Add(null);
                            }
                        }
                    }
                }
            }

            // This trace's own frames come last, so the list runs oldest captured trace to newest.
            if (frames1 != null) 
            {
                frames.AddRange(frames1);
            }

            return frames;
        }
    }
}
