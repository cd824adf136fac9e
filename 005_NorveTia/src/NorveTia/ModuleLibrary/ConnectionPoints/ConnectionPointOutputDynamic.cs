using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using NorveTia.ModuleLibrary.Modules;

namespace NorveTia.ModuleLibrary.ConnectionPoints
{
	/// <summary>
	/// Represents an output signal emitter.
	/// </summary>
	public class ConnectionPointOutputDynamic : ConnectionPointOutputBase
	{
		//Data
		//Type of information sent
		private Type _type;

		//Delegate that holds the list of bounded methods
		//TO implement the publisher/subscriber pattern
		private delegate void ConnectionPointInputDelegate(IConnectionPointType information, ModuleBase sourceModule);
		/// <summary>
		/// Each bound input method is one entry in this multicast event. The same delegate instance
		/// is also the key for that input's lock.
		/// </summary>
		private event ConnectionPointInputDelegate _event;

		//Lock to synchronize access to the publish/subscribe pattern
		private object _lockEvent = new object();

		//Collection of input connection point locks
		private Dictionary<Object, Object> _collectionInputConnectionPointLocks;

		/// <summary>
		/// Represents an input connection point to unbound.
		/// </summary>
		struct IdentifierInputConnectionPoint
		{
			private ConnectionPointInputDelegate _delegateInputConnectionPoint;
			public ConnectionPointInputDelegate DelegateInputConnectionPoint
			{
				get { return _delegateInputConnectionPoint; }
				set { _delegateInputConnectionPoint = value; }
			}
			private MethodInfo _methodInputConnectionPoint;
			public MethodInfo MethodInputConnectionPoint
			{
				get { return _methodInputConnectionPoint; }
				set { _methodInputConnectionPoint = value; }
			}
		}

		/// <summary>
		/// Sets the name and the type of the connection point.
		/// </summary>
		public ConnectionPointOutputDynamic(string nameConnectionPoint, Type typeConnectionPoint)
			: base(nameConnectionPoint)
		{
			_collectionInputConnectionPointLocks = new Dictionary<object, object>();
			_type = typeConnectionPoint;
		}

		/// <summary>
		/// Connects an output signal to an the method of an input
		/// connection point of a specific module.
		/// </summary>
		/// <param name="moduleConnectionPoint">The module containing the method bounded to this output.</param>
		/// <param name="methodConnectionPoint">The method to connect to this output.</param>
		/// <param name="lockMethodConnectionPoint">The locking object for synchronizing the bounded method with other connection points.</param>
		/// <returns>The identifier to use for removing this method bound from this output.</returns>
		public override object BindInputConnectionPoint(object moduleConnectionPoint, MethodInfo methodConnectionPoint, object lockMethodConnectionPoint)
		{
			IdentifierInputConnectionPoint structConnection = new IdentifierInputConnectionPoint();
			// Throws if the method's signature does not match (IConnectionPointType, ModuleBase)
			// returning void.
			ConnectionPointInputDelegate eventConnectionPoint =
				(ConnectionPointInputDelegate)Delegate.CreateDelegate(typeof(ConnectionPointInputDelegate), moduleConnectionPoint, methodConnectionPoint);

			lock (_lockEvent)
			{
				// The subscription and its lock are added under one lock, so Send never sees one
				// without the other.
				_event += eventConnectionPoint;
				if (lockMethodConnectionPoint != null)
				{
					// Delegates are equal when target and method are equal. Binding the same
					// method of the same module twice with a non-null lock makes Add throw on the
					// duplicate key, after the delegate was already added to the event.
					_collectionInputConnectionPointLocks.Add(eventConnectionPoint, lockMethodConnectionPoint);
				}
			}

			// The returned struct is boxed; it is the only handle UnbindInputConnectionPoint
			// accepts.
			structConnection.DelegateInputConnectionPoint = eventConnectionPoint;
			structConnection.MethodInputConnectionPoint = methodConnectionPoint;
			return structConnection;
		}

		/// <summary>
		/// Unbinds this output connection point from a specific input connection point of a module.
		/// </summary>
		/// <param name="identifierToUnbind">The object that uniquely identifies the input connection point from the bound method list.</param>
		public override void UnbindInputConnectionPoint(object identifierToUnbind)
		{

			// Unboxing throws unless the argument is a value returned by BindInputConnectionPoint.
			IdentifierInputConnectionPoint structConnection = (IdentifierInputConnectionPoint)identifierToUnbind;
			lock (_lockEvent)
			{
				// If the same method was bound more than once, this removes only the last matching
				// subscription; removing one not present does nothing.
				_event -= structConnection.DelegateInputConnectionPoint;
				if (_collectionInputConnectionPointLocks.ContainsKey(structConnection.DelegateInputConnectionPoint))
				{
					_collectionInputConnectionPointLocks.Remove(structConnection.DelegateInputConnectionPoint);
				}
			}
		}

		/// <summary>
		/// Sends the passed information to the input connection points bounded to this output.
		/// </summary>
		/// <param name="information">The object containing the information to send.</param>
		/// <param name="sourceModule">The module that sends the information.</param>
		public void Send(IConnectionPointType information, ModuleBase sourceModule)
		{
			lock (_lockEvent)
			{
				// With no subscribers, no input locks are taken.
				if (_event != null)
				{
					// Every registered input lock is held for the whole call, so each bound method
					// runs while all of them are held. They are taken in dictionary enumeration
					// order.
					foreach (KeyValuePair<object, object> pair in _collectionInputConnectionPointLocks)
					{
						Monitor.Enter(pair.Value);
					}

					try
					{
						// If one subscriber throws, the remaining subscribers of the multicast
						// call are not invoked.
						_event(information, sourceModule);
					}
					finally
					{
						// Released in the finally block, so locks are freed even when a subscriber
						// throws.
						foreach (KeyValuePair<object, object> pair in _collectionInputConnectionPointLocks)
						{
							Monitor.Exit(pair.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the type of the information sent through this connection point.
		/// </summary>
		public override Type Type
		{
			get { return _type; }
		}

	}
}
