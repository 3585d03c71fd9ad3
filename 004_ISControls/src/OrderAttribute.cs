/*
 * Class attribute carrying an integer order value given at construction.
 */
using System;

namespace IS.Controls
{
    [AttributeUsage(AttributeTargets.Class)]
    public class OrderAttribute : Attribute
    {
        public int Order { get; set; }

        public OrderAttribute(int order)
        {
            Order = order;
        }
    }
}
