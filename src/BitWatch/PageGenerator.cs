/*
 * Holds one fetch of pool account data as plain structs: three account totals and a per-worker
 * list; PageGenerator has only an empty constructor.
 */
using System;
using System.Collections.Generic;
using MonoTouch.Foundation;
using MonoTouch.NewsstandKit;
using MonoTouch.UIKit;


namespace BitWatch
{
    public class PageGenerator
    {
        public PageGenerator()
        {
        }
    }
    public struct DeepBitData {
        public double confirmed_reward;
        public double hashrate;
        public double payout_history;
        /// <summary>
        /// Null until UpdateDetails assigns a list; readers fall back to an empty one.
        /// </summary>
        public List<Worker> Workers;
    }
    public struct Worker {
        public String name;
        public bool alive;
        public long shares;
        public long stales;
    }
}
