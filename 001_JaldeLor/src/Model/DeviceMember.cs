/*
 * Identifies one member of a device by its channel direction, receive or transmit, and its com
 * object number; IsEqual counts two members as the same when both values match.
 */
using System;

using JaldeLor.Model;


namespace JaldeLor.Model
{
    public class DeviceMember
    {
        public enum ChannelType 
        {
            rxChannel,
            txChannel
        }
        private ChannelType channel;
        private int comObjectNumber;

        public DeviceMember(ChannelType channel, int comNumber)
        {
            this.channel = channel;
            this.comObjectNumber = comNumber;
        }

        public ChannelType Channel
        {
           get { return this.channel; }
           set { this.channel = value; }
        }

        public int ComObjectNumber
        {
            get { return this.comObjectNumber; }
            set { this.comObjectNumber = value; }
        }

        /// <summary>
        /// Compares by value rather than by reference. The argument must not be null, since its
        /// fields are read directly.
        /// </summary>
        public bool IsEqual(DeviceMember memberToBeComparedWith)
        {
            if (memberToBeComparedWith.channel.Equals(this.channel)&&
                memberToBeComparedWith.comObjectNumber.Equals(this.comObjectNumber))
            {
                return true;
            }
            else
            {
                return false;
            }

        }
    }
}
