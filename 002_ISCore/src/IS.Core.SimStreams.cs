/*
 * Keeps a collection of SimStream items and keeps each item's HasError flag in step with its name.
 * Every added stream is subscribed, so its property changes go through stream_PropertyChanged to
 * PropertyHasChanged and then to the collection's own OnChange. PropertyHasChanged removes a
 * stream on Delete and rechecks names, ignoring case. Serialize writes each stream's XML in turn,
 * and Deserialize builds one stream per child node through AddNew.
 */
using IS.Helper;
using System;
using System.ComponentModel;
using System.Text;
using System.Xml;

namespace IS.Core
{
	public class SimStreams : ThreadSafeCollection<SimStream>, IISSerializable
	{
		/// <summary>
		/// Overridable factory behind both AddNew overloads, so a subclass can supply a derived
		/// stream type.
		/// </summary>
		public virtual SimStream CreateNewStream()
		{
			return new SimStream();
		}

		public SimStream AddNew(bool hasErrorflg = true)
		{
			SimStream stream = CreateNewStream();
			AddNew(stream,hasErrorflg);

			if (string.IsNullOrEmpty(stream.Name)&&hasErrorflg)
			{
				stream.HasError = true;
			}

			return stream;
		}

		/// <summary>
		/// A stream is subscribed and added only if its name is blank or not yet taken, ignoring
		/// case. A named duplicate is dropped and nothing reports it, though the AddNew overloads
		/// still return it.
		/// </summary>
		public void AddNew(SimStream stream, bool hasErrorflg = true)
		{
			if (string.IsNullOrEmpty(stream.Name) || !ContainStream(stream.Name))
			{
                stream.PropertyChanged += stream_PropertyChanged;
				if (string.IsNullOrEmpty(stream.Name) && hasErrorflg)
				{
					stream.HasError = true;
				}
				Add(stream);
			}
		}

        void stream_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var stream = sender as SimStream;
            if (stream == null)
            {
                return;
            }
            PropertyHasChanged(stream, e.PropertyName);
            OnChange(e.PropertyName);
        }

		/// <summary>
		/// The stream is filled from XML before it is subscribed, so those assignments do not pass
		/// through PropertyHasChanged.
		/// </summary>
		public SimStream AddNew(XmlNode child)
		{
			SimStream stream = CreateNewStream();
			stream.Deserialize(child);
			AddNew(stream, true);
			if (string.IsNullOrEmpty(stream.Name))
			{
				stream.HasError = true;
			}
			return stream;
		}

		public bool ContainStream(string name)
		{
			foreach (SimStream item in this)
			{
				if (string.Equals(item.Name, name, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		public virtual void PropertyHasChanged(SimStream stream, string propertyName)
		{
			if (stream == null || !CanUpdate){return;}
			if (propertyName == "Delete")
			{
				Remove(stream);
				return;
			}

			// A name change rechecks every stream, and NumName counts the stream itself. Streams
			// named "Feed" and "feed" each give 2 and both get HasError; renaming one of them
			// clears the other in the sweep.
			if (propertyName=="Name"){
				 if (NumName(stream.Name)>1)
                {
                    stream.HasError = true;
                    Logs.CurrentLog.AddNew(string.Format("Stream '{0}' already exists.", stream.Name), LogType.Error);
                }
				else if (string.IsNullOrEmpty(stream.Name))
				{
					stream.HasError = true;
				}
                else
                {
                    stream.HasError = false;
                }

                foreach (var sim in this)
                {
                    if (NumName(sim.Name) > 1 || string.IsNullOrEmpty(sim.Name))
                    {
                        sim.HasError = true;
                    }
                    else
                    {
                        sim.HasError = false;
                    }
                }

			}else if (string.IsNullOrEmpty(stream.Name)){
                     stream.HasError = true;
			}
		}

        private int NumName(string name)
        {
            var num = 0;
            foreach (var t in this)
            {
                if (string.Equals(t.Name, name, StringComparison.InvariantCultureIgnoreCase))
                {
                    num++;
                }
            }
            return num;
        }

        public virtual void Serialize(StringBuilder sb)
        {
            foreach (SimStream item in this)
            {
                item.Serialize(sb);
            }
        }

		public virtual void Deserialize(XmlNode node)
		{
			foreach (XmlNode item in node.ChildNodes)
			{
				AddNew(item);
			}
		}
	}
}
