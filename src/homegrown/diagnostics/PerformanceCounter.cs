using System;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Timers;

using homegrown.util;
using homegrown.xml;

namespace homegrown.diagnostics
{
	
	/// <summary>
	/// <para>
	/// Represents performance counter.</para> 
	/// </summary>
	/// <remarks>
	///	This object can be used for detailed tests and optimization.
	///	<para>
	///	It allows you to create performance counter which allows you to
	///	watch the performance of some processes. You can indicate type of
	///	counter, interval of refreshing in milliseconds. If the type of
	///	performance counter set to
	///	<see cref="PerformanceCounterType.DependsOn2Reads"/>, counter can
    ///	refresh its value per 1 second (1000 milliseconds).</para>
	///	<para>
	///	This object can be used when you are developing console
	///	applications. It can write down information about performance counter
	///	into XML or text(user friendly) file.</para>
	/// </remarks>
	/// <example>
	/// <para>
	/// An example of using PerformanceCount
	/// in the manager class of page where we register all the counters we use.
	/// Then you can call it from your page using: <c>PerformanceCounter instance = AppFramework.GetPerformanceCounter(counterkey1);</c></para>
	/// </example>
	/// <code language="C#">
	///	PerformanceCounter persons = new PerformanceCounter("ASP.NET Applications",
	///		"Requests/Sec", "__Total__");
	///	PerformanceCounter requests	= new PerformanceCounter("ASP.NET Applications",
	///		"Request Execution Time", "__Total__");
	///	PerformanceCounter memory = new PerformanceCounter("Process", "Private Bytes",
	///		@"w3wp", true, PerformanceCounterType.DependsOn2Reads, 1000);
	///	manager.Add(counterkey1, persons);
	///	manager.Add(counterkey1,	requests);
	///	manager.Add(counterkey1, memory);
	///	AppFramework.InitPerformanceCounters(@"C:\projects\performance\counters\GLOBAL.XML");
	///	PerformanceCounter instance = AppFramework.GetPerformanceCounter("counterkey1");
	///	Console.WriteLine(instance.GetInfo());
	///	Console.WriteLine(instance.GetXmlInfo());
	///	instance.Close();
	/// </code>
	///	<example>
	///	This is the example of the initialization XML file:
	///	<code language="XML">
	///		<![CDATA[
	///			<?xml version="1.0" encoding="utf-8"?>
	///		
	///			<counters>
	///		
	///				<counter
	///					categoryname="ASP.NET Applications"
	///					countername="Requests/Sec"
	///					name="persons"
	///					instancename="__Total__"
	///				/>
	///				<counter
	///					categoryname="ASP.NET Applications"
	///					countername="Request Execution Time"
	///					name="requests"
	///					instancename="__Total__"
	///				/>
	///				<counter
	///					categoryname="Process"
	///					countername = "Private Bytes"
	///					readonly = "true"
	///					type="2"
	///					interval="1000"
	///					instancename="w3wp"
	///					name="memory"
	///				/>
	///		
	///			</counters>
	///		]]>
	///	</code>
	///</example>
	public class PerformanceCounter : IPerfomance, IDisposable 
	{
		/// <summary>
		/// Gets the name of PerformanceCounter category.
		/// </summary>
		/// <value>
		/// A <see cref="String"/> containing the name of the category this
		/// <see cref="PerformanceCounter"/> is associated with.
		/// </value>
		public string CategoryName
		{
			get
			{
				if(counter == null)
				{
					return null;
				}
				else
				{
					return counter.CategoryName;
				}
			}
		}

		/// <summary>
		/// Gets the name of instance of counter performance.
		/// </summary>
		/// <value>
		/// A <see cref="String"/> containing the instance name count.
		/// </value>
		public string CounterName
		{
			get
			{
				if(counter == null)
				{
					return null;
				}
				else
				{
					return counter.CounterName;
				}
			}
		}

		/// <summary>
		/// Gets the instance name of the performance counter.
		/// </summary>
		/// <value>
		/// A <see cref="String"/> containing the instance name of this
		/// performance counter.
		/// </value>
		public string InstanceName
		{
			get
			{
				if(counter == null)
				{
					return null;
				}
				else
				{
					return counter.InstanceName;
				}
			}
		}

		/// <summary>
		/// Reports true when no counter exists, so callers never try to write to a missing counter.
		/// </summary>
		public bool ReadOnly
		{
			get 
			{
				if(counter == null)
				{
					return true;
				}
				return counter.ReadOnly;
			}
		}

		/// <summary>
		/// Gets and sets the counter type of the performance counter.
		/// </summary>
		/// <value>
		/// A <see cref="PerformanceCounterType"/> equal to
		/// <see cref="PerformanceCounterType.Normal"/> for a performance
		/// counter with an instantaneous value or
		/// <see cref="PerformanceCounterType.DependsOn2Reads"/> for a
		/// performance counter with a value that depends on two reads, the
		/// current value and the previous value.
		/// </value>
		public PerformanceCounterType Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>
		/// Gets the current refreshing interval in ms.
		/// </summary>
		/// <value>
		/// A <see cref="double"/> containing the refreshing interval of this
		/// performance counter.
		/// </value>
		public double Interval
		{
			// Returns -1 when no timer exists, i.e. for counters that are not DependsOn2Reads.
			get
			{
				if(tmr == null)
				{
					return -1;
				}
				return tmr.Interval;
			}
		}

		/// <summary>
		/// Gets the raw value of the the performance counter.
		/// </summary>
		/// <value>
		/// A <see cref="float"/> containing the raw value of the counter. 
		/// </value>
		public float Value
		{
			get
			{
				// Rate counters return the value cached by the timer instead of calling NextValue,
				// because two calls too close together give a meaningless rate. Stays -1 until the
				// first tick.
				if(type == PerformanceCounterType.DependsOn2Reads)
				{
					return dependsOn2ReadsValue;
				}
				if(counter == null)
				{
					return -1;
				}
				// Each read calls NextValue on the system counter, so reading twice in a row
				// advances it twice.
				return counter.NextValue();
			}
		}

		/// <summary>
		/// Gets the performance counter referenced by this instance.
		/// </summary>
		/// <value>
		/// A <see cref="PerformanceCounter"/> containing current performance counter.
		/// </value>
		/// <remarks>
		/// This <see cref="PerformanceCounter"/> <see cref="Counter"/>
		/// property can return null if the performance counter is not
		/// instantiated.
		/// </remarks>
        public System.Diagnostics.PerformanceCounter Counter
		{
			get
			{
				return this.counter;
			}
		}

		/// <overload>
		/// <para>
		/// Initializes a new instance of the class.</para> 
		/// </overload>
		/// <summary>
		/// Constructs a new <see cref="PerformanceCounter"/> instance with the specified 
		/// category name and counter name.
		/// </summary>
		/// <param name="categoryName">The category name of this <see cref="PerformanceCounterAttribute"/>.</param>
		/// <param name="counterName">The name of the counter of this <see cref="PerformanceCounterAttribute"/>.</param>
		public PerformanceCounter(string categoryName, string counterName) : this(categoryName, counterName, null) {}

		/// <overload>
		/// <para>
		/// Initializes a new instance of the class.</para> 
		/// </overload>
		/// <summary>
		/// Constructs a new <see cref="PerformanceCounter"/> instance with the specified 
		/// category name and counter name.
		/// </summary>
		/// <param name="categoryName">The category name of this <see cref="PerformanceCounterAttribute"/>.</param>
		/// <param name="counterName">The name of the counter of this <see cref="PerformanceCounterAttribute"/>.</param>
		/// <param name="instanceName">An instance name of this PerformanceCounter object.</param>
		public PerformanceCounter(string categoryName, string counterName, string instanceName) : 
				this(categoryName, counterName, instanceName, true) {}

		/// <overload>
		/// <para>
		/// Initializes a new instance of the class.</para> 
		/// </overload>
		/// <summary>
		/// Constructs a new <see cref="PerformanceCounter"/> instance with the specified 
		/// category name and counter name.
		/// </summary>
		/// <param name="categoryName">The category name of this <see cref="PerformanceCounterAttribute"/>.</param>
		/// <param name="counterName">The name of the counter of this <see cref="PerformanceCounterAttribute"/>.</param>
		/// <param name="instanceName">An instance name of this PerformanceCounter object.</param>
		/// <param name="readOnly">
		/// Allows the developer to get the value property
		/// (defaults to be equal to <see langword="true"/>) when
		/// <see langword="false"/> sets itself in the set state too so you
		/// can also use the value property to set the value of the instance
		/// in the system.
		/// </param>
		/// <remarks>
		///	Used in the case when performance counter will not be used as a
		///	counter and you would like to have assigned some variable to it.
		///	Example: var PerformanceCounter = _counter;
		/// </remarks>
		public PerformanceCounter(
			string categoryName, string counterName, string instanceName, bool readOnly) : 
			this(categoryName, counterName, instanceName, readOnly, PerformanceCounterType.Normal, PerformanceCounter.IntervalDefault) {}


		/// <summary>
		/// The interval in milliseconds that the performance counter should
		/// be refreshed with. Only used if the performance counter type is
		/// <see cref="PerformanceCounterType.DependsOn2Reads"/>.
		/// </summary>
		/// <value>
		/// <para>1000 ms or 1 second.</para>
		/// </value>
		/// <remarks>
		/// Only used if the performance counter type is
		/// <see cref="PerformanceCounterType.DependsOn2Reads"/>.
		/// </remarks>
		public const double IntervalDefault = 1000;
	
		/// <overload>
		/// <para>
		/// Initializes a new instance of the class.</para> 
		/// </overload>
		/// <summary>
		/// Constructs a new
		/// <see cref="PerformanceCounter"/> instance with the specified 
		/// category name and counter name.
		/// </summary>
		/// <param name="categoryName">The category name of this
		/// <see cref="PerformanceCounter"/>.
		/// </param>
		/// <param name="counterName">
		/// The name of the counter of this
		/// <see cref="PerformanceCounter"/>.
		/// </param>
		/// <param name="instanceName">
		/// An instance name of this
		/// <see cref="PerformanceCounter"/> object.
		/// </param>
		/// <param name="readOnly">
		/// Allows the developer to get the value property
		/// (defaults to be equal to <see langword="true"/>) when
		/// <see langword="false"/> sets itself in the set state too so you
		/// can also use the value property to set the value of the instance
		/// in the system.
		/// </param>
		/// <param name="type">
		/// A <see cref="PerformanceCounterType"/> value that represents
		/// performance counter type.
		/// </param>
		/// <param name="interval">
		///	If type is retrieving of the counter based on 2 reads (the previous and the current values) - set interval of retrieving the values.
		/// <para>The value must be in milliseconds.</para>
		///	<para>
		///	Only used if the performance counter type is
		///	<see cref="PerformanceCounterType.DependsOn2Reads"/>.</para>
		/// </param>
		///	<remarks>
		///	Used in the case when performance counter will not be used as a
		///	counter and you would like to have assigned some variable to it.
		///	Example: var PerformanceCounter = _counter;
		///	</remarks>
		public PerformanceCounter(
			string categoryName, string counterName, string instanceName, bool readOnly, 
			PerformanceCounterType type, double interval)
		{
			constructor(categoryName, counterName, instanceName, readOnly, type, interval);
		}


		private float dependsOn2ReadsValue = -1;

		private System.Diagnostics.PerformanceCounter counter;
		private PerformanceCounterType type;
		private System.Timers.Timer tmr;

		/// <summary>
		/// Shared by the parameter constructors and the XML constructor. The system counter is
		/// created first, so an unknown category or counter throws before any timer starts.
		/// </summary>
		private void constructor(
			string _categoryName, string _counterName, string _instanceName, bool _readOnly, 
			PerformanceCounterType _type, double _interval)
		{
			this.type = _type;

			counter = new System.Diagnostics.PerformanceCounter(_categoryName, _counterName, _instanceName, _readOnly);

			// The timer runs only for DependsOn2Reads counters, sampling every interval
			// milliseconds; e.g. 1000 gives one fresh value per second.
			if(type == PerformanceCounterType.DependsOn2Reads)
			{
				tmr = new System.Timers.Timer();
				tmr.Interval = _interval;
				// The timer is enabled before the handler is attached, so a very short interval
				// could elapse once with no handler.
				tmr.Enabled = true;
				tmr.Elapsed += new ElapsedEventHandler(refresh);
			}
		}

		/// <summary>
		/// Runs on a timer pool thread; the cached float is written without a lock.
		/// </summary>
		private void refresh(object sender, ElapsedEventArgs e)
		{
			if(this.counter != null)
			{
				this.dependsOn2ReadsValue = this.counter.NextValue();
			}
		}


		/// <overload>
		/// <para>
		/// Initializes a new instance of the class.</para> 
		/// </overload>
		/// <summary>
		/// Constructs a new
		/// <see cref="PerformanceCounter"/>.
		/// </summary>
		/// <param name="doc">
		///	XML callendar message with such format: <c><![CDATA[<counter name= instancename= interval= type = countername= categoryname= readonly=> </counter>]]></c>.
		/// </param>
		public PerformanceCounter(Document doc) 
		{
			// Missing elements keep these defaults: normal type, 1000 ms interval and read-only.
			string _categoryName = null;
			string _counterName = null;
			string _instanceName = null;
			PerformanceCounterType _type = PerformanceCounterType.Normal;
			double _interval = IntervalDefault;
			bool _readOnly = true;

			if(doc.SelectElement("/counter/categoryname") != null)
			{
				_categoryName = doc.SelectElement("/counter/categoryname").Text;
			}
			if(doc.SelectElement("/counter/countername") != null)
			{
				_counterName = doc.SelectElement("/counter/countername").Text;
			}
			if(doc.SelectElement("/counter/instancename") != null)
			{
				_instanceName = doc.SelectElement("/counter/instancename").Text;
			}
			if(doc.SelectElement("/counter/interval") != null)
			{
				// The interval is parsed as an integer, so a fractional value such as "1500.5"
				// throws FormatException.
				_interval = Convert.ToInt32(doc.SelectElement("/counter/interval").Text);
			}
			if(doc.SelectElement("/counter/type") != null)
			{
				// The type is parsed as a number and cast to the enum, e.g. "2" is taken as that
				// enum value.
				_type = (PerformanceCounterType) Convert.ToDouble(doc.SelectElement("/counter/type").Text);
			}
			if(doc.SelectElement("/counter/readonly") != null)
			{
				_readOnly = Convert.ToBoolean(doc.SelectElement("/counter/readonly").Text);
			}

			this.constructor(_categoryName, _counterName, _instanceName, _readOnly, _type, _interval);
		}
	

		/// <summary>
		/// Returns counter value into XML format
		/// </summary>
		/// <returns>
		/// A <see cref="String"/> containing the value of the counter in XML
		/// format.
		/// </returns>
		/// <example>
		/// This is the example of the output from the method:
		/// <code language="XML">
		///		<![CDATA[
		///			<?xml version="1.0" encoding="utf-8"?>
		///		
		///			<counter
		///				time="12:00:00 AM"
		///				categoryname="ASP.NET Applications"
		///				countername="Request Execution Time"
		///				instancename="__Total__"
		///			>0</counter>
		///		]]>
		///	</code>
		/// </example>
		/// <remarks>
		///	Please, see <see cref="Value"/> method to create XML document time attribute.
		/// </remarks>
		public virtual string GetXmlInfo()
		{
			XmlDocument xml = new XmlDocument();
			XmlElement element = xml.CreateElement("counter");
			// The time attribute uses the current culture's long time format, so output differs
			// between machines.
			element.SetAttribute("time", DateTime.Now.ToLongTimeString());
			element.SetAttribute("categoryname", this.CategoryName);
			element.SetAttribute("countername", this.CounterName);
			if(!StringUtil.IsEmpty(this.InstanceName))
			{
				element.SetAttribute("instancename", this.InstanceName);
			}
			// Reading Value here advances a normal counter's sample.
			element.AppendChild(xml.CreateTextNode(this.Value.ToString()));
			xml.AppendChild(element);

			return xml.OuterXml;
		}
		
		/// <summary>
		/// Returns counter value into user-friendly format.
		/// </summary>
		/// <returns>
		/// A <see cref="String"/> with performance counter initialization properties.
		/// </returns>
		public virtual string GetInfo()
		{
			StringBuilder outputMessage = new StringBuilder();
			outputMessage.Append(string.Format(@"TIME = {0} CATEGORY = {1} NAME = {2} ",
				DateTime.Now.ToLongTimeString(), 
				this.CategoryName, this.CounterName));
			if(!StringUtil.IsEmpty(this.InstanceName))
			{
				outputMessage.Append(
					string.Format(
						"INSTANCE = {0}", 
						this.InstanceName
					)
				);
			}
			outputMessage.Append(
				string.Format(
					"{0} Value = {1}", 
					Environment.NewLine, 
					this.Value
				)
			);

			return outputMessage.ToString();
		}

		/// <summary>
		/// Sets the performance counter and refresh timer to null, and notifies
		/// the system that it no longer requires the resources of the
		/// <see cref="PerformanceCounter"/> instance that has been closed.
		/// </summary>
		/// <remarks>
		/// It is not mandatory to call
		/// <see cref="PerformanceCounter.Close"/> when you are finished using
		/// the <see cref="PerformanceCounter"/>; however, it is recommended
		/// that you do so rather than let garbage collection reclaim the
		/// memory.
		/// </remarks>
		public virtual void Close()
		{
			// Close and Dispose each release the counter and timer but do not set them to null, so
			// properties still reach the closed objects.
			if(counter != null)
			{
				counter.Close();
			}
			if(tmr != null)
			{
				tmr.Close();
			}
		}

		/// <summary>
		/// Sets the performance counter and refresh timer to null, and notifies
		/// the system that it no longer requires the resources of the
		/// <see cref="PerformanceCounter"/> instance that has been closed.
		/// </summary>
		/// <remarks>
		/// It is not mandatory to call
		/// <see cref="PerformanceCounter.Dispose"/> when you are finished using
		/// the <see cref="PerformanceCounter"/>; however, it is recommended
		/// that you do so rather than let garbage collection reclaim the
		/// memory.
		/// </remarks>
		public virtual void Dispose()
		{
			if(counter != null)
			{
				counter.Dispose();
			}
			if(tmr != null)
			{
				tmr.Dispose();
			}
		}
	}
}
