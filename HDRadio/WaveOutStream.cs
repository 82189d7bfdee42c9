/*
 * Buffers 16-bit PCM bytes from a producer in a concurrent byte queue and hands them to a wave
 * player through Read. AddSamples queues data only between Start and Stop, and Stop also empties
 * the queue. Each sample is queued twice to fill the four-channel layout that WaveFormatEx
 * reports.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MJSGAudio; using MJSGAudio.Wave;

namespace HDRadio
{
    public class WaveOutStream : WaveStream
    {
        bool Streaming;

        /// <summary>
        /// FIFO of single bytes shared by the thread calling AddSamples and the thread calling
        /// Read.
        /// </summary>
        ConcurrentQueue<byte> SourceStream;

        public WaveOutStream()
        {
            SourceStream = new ConcurrentQueue<byte>();
        }

        public void AddSamples(byte[] buffer, int bufferLength)
        {
            if (Streaming)
            {
                var bufferOffset = 0;

                // Halving bufferLength counts whole 16-bit samples, and an odd last byte is
                // dropped. For example, 8 input bytes give 4 samples and 16 queued bytes.
                for (var i = 0; i < bufferLength / 2; i++)
                {
                    SourceStream.Enqueue(buffer[bufferOffset]);
                    SourceStream.Enqueue(buffer[bufferOffset + 1]);

                    if (WaveFormatEx != null)
                    {
                        // With four channels, each sample is queued twice, so stereo input L,R is
                        // queued as L,L,R,R.
                        if(WaveFormatEx.Channels == 4)
                        {
                            SourceStream.Enqueue(buffer[bufferOffset]);
                            SourceStream.Enqueue(buffer[bufferOffset + 1]);
                        }

                        if (WaveFormatEx.Channels == 5)
                        {
                            SourceStream.Enqueue(buffer[bufferOffset]);
                            SourceStream.Enqueue(buffer[bufferOffset + 1]);
                        }

                        if (WaveFormatEx.Channels == 6)
                        {
                            SourceStream.Enqueue(buffer[bufferOffset]);
                            SourceStream.Enqueue(buffer[bufferOffset + 1]);
                        }
                    }

                    bufferOffset += 2;
                }
            }
        }



        public void Stop()
        {
            Streaming = false;
            // Clearing the queue keeps a later Start from replaying stale samples.
            SourceStream.Clear();
        }

        public void Start()
        {
            Streaming = true;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // A stream read returning zero signals end of stream, so one silent byte keeps the
            // player reading while the queue is empty.
            if (SourceStream.Count == 0)
            {
                buffer[offset] = 0;
                return 1;
            }

            else
            {



                var bufferOffset = 0;

                // Copying stops at count bytes or when the queue runs dry, and the return value is
                // the number of bytes copied.
                for (bufferOffset = 0; bufferOffset < count; bufferOffset++)
                {
                    if (SourceStream.TryDequeue(out byte sample))
                    {
                        buffer[offset + bufferOffset] = sample;
                    }

                    else
                        break;
                }

                return bufferOffset;
                
            }
            
        }

        public override WaveFormat WaveFormat
        {
            get { return new WaveFormatExtensible(44100, 16, 2); }
        }

        public override WaveFormatExtensible WaveFormatEx
        {
            get
            {
                // A new format object is built on every get, so the channel count read by AddSamples is
                // always 4.
                WaveFormatExtensible format = new WaveFormatExtensible(44100, 16, 4);
                // In the standard speaker mask, 3 is front left plus front right, and 16 and 32
                // are back left and back right.
                format.ChannelMask = 3 | 16 | 32;

                return format;
            }
        }

        public override long Length
        {
            // Counts only the bytes still queued, so it shrinks as Read consumes them.
            get { return SourceStream.Count; }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
    }
}
