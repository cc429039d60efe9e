/*
 * Abstract service whose subclasses supply the current UTC time.
 */
using System;

namespace CoreFramework 
{
    public abstract class TimeService : Service
    {
        public abstract DateTime GetUTCNow();
    }
}
