/*
 * Keeps pools of reusable objects, one per type, and creates each object by reflection. ObjectPool
 * holds one PooledObjectType per registered type in a list sorted by the type's runtime handle
 * value, so every lookup is a binary search. It sends GetObject and ReleaseObject to the matching
 * entry and, if AutoRegisterTypes is on, registers an unknown type the first time it is used. Each
 * PooledObjectType counts its live instances against a minimum and a maximum. It hands out idle
 * instances from a queue and creates new ones while under the cap. On release it calls a
 * parameterless recycle method, then queues the instance again. Each entry guards its state by
 * locking itself, and the registry locks its list.
 */
namespace ZalriRex.Tools.Collections
{
    using System;
    using System.Collections;
    using System.Threading;
    using System.Reflection;

    /// <summary>
    /// A pool entry for one type. m_Instances counts every instance the entry has created and still
    /// accounts for, whether idle in m_ReadyQueue or handed out; the methods below change the queue
    /// and the count while holding a lock on this object.
    /// </summary>
    public class PooledObjectType : IDisposable
    {
        /// <summary>
        /// The runtime type handle value of m_ObjectType, which ObjectPool uses as the key to sort
        /// and search its entries.
        /// </summary>
        private Int64 m_Signature;
        private Type m_ObjectType;
        private ConstructorInfo m_Constructor;
        /// <summary>
        /// Arguments passed to every construction; null selects the parameterless constructor.
        /// </summary>
        private Object[] m_ConstructorParameters;
        private MethodInfo m_RecycleMethod;
        private Int32 m_MinInstances;
        /// <summary>
        /// Upper bound on m_Instances; any value below 1 means no bound, and the MaxInstances
        /// setter stores 0 as -1.
        /// </summary>
        private Int32 m_MaxInstances;
        private Int32 m_Instances;
        /// <summary>
        /// Idle instances ready to hand out, served first in, first out.
        /// </summary>
        private Queue m_ReadyQueue;
        private Boolean m_AsyncRecycling;
        /// <summary>
        /// A delegate over Recycle that ReleaseObject hands to the thread pool when AsyncRecycling
        /// is on.
        /// </summary>
        private WaitCallback m_AsyncRecycleCallback;
        private Boolean m_Disposed;

        private PooledObjectType()
        {
        }

        /// <summary>
        /// Settles the recycle method, the instance limits and the constructor, then creates
        /// MinInstances objects up front; any failure here throws, so a type that cannot be built
        /// never becomes a pool entry.
        /// </summary>
        internal PooledObjectType(Type ObjectType, String recycleMethod, Object[] ConstructorParameters)
        {
            //Init attributes
            this.m_ObjectType = ObjectType;
            this.m_Signature = ObjectType.TypeHandle.Value.ToInt64();
            this.m_AsyncRecycleCallback = new WaitCallback(Recycle);

            //Find any 'Recycle' method from the IPooledObject interface
            //This will be overridden by any supplied method name or the ObjectType.
            if (recycleMethod != null)
            {
                // Type.GetMethod with an empty type array matches only a public method that takes
                // no parameters; a lookup error is swallowed and then reported by the null check
                // below.
                try { this.m_RecycleMethod = ObjectType.GetMethod(recycleMethod, new Type[0]); }
                catch {}
                if (this.m_RecycleMethod == null) throw new NullReferenceException("Recycle method '" + recycleMethod + "\x28\x29' does not exist in type '" + ObjectType.Name + "'");
            }
            else
            {
                try
                {
                    // GetInterfaceMap throws when the type does not implement IPooledObject, and
                    // the empty catch then leaves no recycle method. The method taken is the
                    // interface's own, so invoking it on an instance runs the type's
                    // implementation.
                    InterfaceMapping imap = ObjectType.GetInterfaceMap(typeof(IPooledObject));
                    foreach(MethodInfo m in imap.InterfaceMethods)
                    {
                        if (m.Name == "Recycle")
                        {
                            this.m_RecycleMethod = m;
                            break;
                        }
                    }
                }
                catch {}
            }

            //Find any 'PooledObject' attribute and determine MinInstances
            //MaxInstances and RecycleMethod if one exists. Overrides the current
            //defaults if specified.
            Attribute attr = Attribute.GetCustomAttribute(ObjectType, typeof(PooledObjectAttribute));
            if (attr != null)
            {
                PooledObjectAttribute pooled = attr as PooledObjectAttribute;
                this.m_MinInstances = pooled.MinInstances;
                this.m_MaxInstances = pooled.MaxInstances;
                // The attribute's recycle method applies only when neither an explicit name nor
                // the interface supplied one.
                if (pooled.RecycleMethod != null && this.m_RecycleMethod == null)
                {
                    this.m_RecycleMethod = ObjectType.GetMethod(pooled.RecycleMethod, new Type[0]);
                    if (this.m_RecycleMethod == null) throw new NullReferenceException("Recycle method '" + pooled.RecycleMethod + "\x28\x29' does not exist in type '" + ObjectType.Name + "'");
                }
            }
            else
            {
                // Without the attribute nothing is created up front and the pool is unbounded
                // (-1).
                this.m_MinInstances = 0;
                this.m_MaxInstances = -1;
            }

            this.m_ConstructorParameters = ConstructorParameters;

            //Determine constructor to use if none is supplied
            if (ConstructorParameters != null)
            {
                Type[] constructorParamTypes = new Type[ConstructorParameters.Length];

                // The constructor is matched by each argument's runtime type; for example, a boxed
                // Int32 followed by a String selects a constructor declared as (Int32, String).
                for(Int32 x=0;x<ConstructorParameters.Length;x++) constructorParamTypes[x] = ConstructorParameters[x].GetType();
                this.m_Constructor = ObjectType.GetConstructor(constructorParamTypes);
                if (this.m_Constructor == null) 
                {
                    String[] paramNames = new String[constructorParamTypes.Length];

                    for (Int32 x=0;x<constructorParamTypes.Length;x++) paramNames[x] = constructorParamTypes[x] == null ? "?" : constructorParamTypes[x].Name;
                    throw new NullReferenceException("Constructor '" + ObjectType.Name + "\x28" + String.Join(", ", paramNames) + "\x29' does not exist in type '" + ObjectType.Name + "'");
                }
            }
            else
            {
                this.m_Constructor = null;
            }

            // The initial queue capacity is the maximum when the pool is bounded, else the
            // minimum; for example, Max 10 gives 10, and no attribute gives 0.
            this.m_ReadyQueue = new Queue(this.m_MaxInstances>0 ? this.m_MaxInstances : this.m_MinInstances);

            //Populate with instances from MinInstances attribute count
            this.m_Instances = 0;
            while (this.m_Instances < this.m_MinInstances)
            {
                // If any creation fails, the instances already created are dropped and the
                // exception leaves the constructor.
                try { this.m_ReadyQueue.Enqueue(CreateInstance()); }
                catch { this.m_ReadyQueue.Clear(); throw; }
                this.m_Instances++;
            }
        }

        internal Int64 Signature 
        {
            get { return this.m_Signature; }
        }

        public Type BaseType 
        {
            get { return this.m_ObjectType; }
        }

        public bool AsyncRecycling
        {
            get {return this.m_AsyncRecycling;}
            set {this.m_AsyncRecycling = value;}
        }

        public Int32 MinInstances
        {
            get { return this.m_MinInstances; }
            set 
            {
                // Raising the minimum creates instances at once until the count reaches it;
                // lowering it destroys nothing.
                Monitor.Enter(this);
                try
                {
                    this.m_MinInstances = value;
                    while (this.m_Instances < this.m_MinInstances)
                    {
                        this.m_ReadyQueue.Enqueue(CreateInstance());
                        this.m_Instances++;
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }

                // Example: with Max 5 and Min set to 8, eight instances exist, so the maximum is
                // raised to 8. This runs after the lock is released and goes through the
                // MaxInstances setter.
                if (this.m_MaxInstances > 0 && this.m_Instances > this.m_MaxInstances) MaxInstances = this.m_MinInstances;
            }
        }

        public Int32 MaxInstances
        {
            get { return this.m_MaxInstances; }
            set 
            {
                Monitor.Enter(this);

                try
                {
                    this.m_MaxInstances = value;
                    // Zero is stored as -1 so that both values mean unbounded.
                    if (this.m_MaxInstances == 0) this.m_MaxInstances = -1;
                    if (this.m_MaxInstances > 0)
                    {
                        // Only idle queued instances can be dropped here. Handed-out ones stay
                        // counted, so m_Instances can stay above the new maximum until Recycle
                        // drops them on release.
                        while (this.m_Instances>this.m_MaxInstances && this.m_ReadyQueue.Count>0)
                        {
                            this.m_ReadyQueue.Dequeue();
                            this.m_Instances--;
                        }
                    }

                    // Keeps Min no greater than Max; for example, Min 4 with Max set to 2 trims
                    // idle items to 2 and lowers Min to 2. Monitor is re-entrant, so the nested
                    // setter can take the same lock.
                    if (this.m_MaxInstances > 0 && this.m_MinInstances > this.m_MaxInstances) MinInstances = this.m_MaxInstances;
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Runs the recycle method on a released instance, then either queues it again or, when the
        /// pool holds more instances than its maximum, drops it from the count. If the method
        /// throws, the instance is dropped and the count lowered.
        /// </summary>
        private void Recycle(Object Item)
        {
            if (this.m_RecycleMethod != null)
            {
                try
                {
                    this.m_RecycleMethod.Invoke(Item, 
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.IgnoreReturn | BindingFlags.Public | BindingFlags.NonPublic, 
                        Type.DefaultBinder, new Object[0], null);

                    //If the recycle is successful (i.e. no structured exceptions occur)
                    //then the object is safe for reuse.
                    //Pulse threads waiting on a recycle
                    Monitor.Enter(this);
                    try
                    {
                        // Example: with Max 3 and m_Instances 4 after the maximum was lowered, the
                        // item is discarded and the count falls to 3.
                        if (this.m_Instances <= m_MaxInstances || this.m_MaxInstances < 0)
                        {
                            this.m_ReadyQueue.Enqueue(Item);
                        }
                        else
                        {
                            this.m_Instances--;
                        }
                    }
                    finally
                    {
                        // Pulse wakes one thread blocked in GetObject(true) so that it can check
                        // the queue again.
                        Monitor.Pulse(this);
                        Monitor.Exit(this);
                    }
                }
                catch 
                {   
                    //If an exception occurs while recycling, the object should be ditched.
                    this.m_Instances--;
                }
            }
        }

        /// <summary>
        /// With no stored constructor, InvokeMember with CreateInstance and null arguments calls
        /// the parameterless constructor; both paths include non-public constructors.
        /// </summary>
        private Object CreateInstance()
        {
            if (this.m_Constructor != null)
                return this.m_Constructor.Invoke(BindingFlags.CreateInstance | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic,
                    Type.DefaultBinder, this.m_ConstructorParameters, null);
            else
                return this.m_ObjectType.InvokeMember(null, 
                    BindingFlags.CreateInstance | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic, 
                    Type.DefaultBinder, null, this.m_ConstructorParameters);
        }

        public Object GetObject()
        {
            return GetObject(false);
        }

        /// <summary>
        /// Returns a queued idle instance if there is one, otherwise creates one while under the
        /// maximum. At the cap it returns null, or, with Wait, blocks until a recycled instance is
        /// queued. A creation exception propagates and leaves the count unchanged, because the
        /// increment comes after the call.
        /// </summary>
        public Object GetObject(Boolean Wait)
        {
            Object item = null;
            Monitor.Enter(this);
            try
            {
                //Check for an object in the queue. If not available
                //then create or wait depending on setup.
                if (this.m_ReadyQueue.Count > 0)
                {
                    item = this.m_ReadyQueue.Dequeue();
                }
                else
                {
                    //Create an object if neccessary
                    if (this.m_Instances < this.m_MaxInstances || this.m_MaxInstances < 0)
                    {
                        item = CreateInstance();
                        this.m_Instances++;
                    }
                    //Otherwise wait for one to become available if required
                    else if (Wait)
                    {
                        // The wait ends with null if the count drops to 0, since no handed-out
                        // instance is then left to come back.
                        while (item == null && this.m_Instances>0)
                        {
                            // Monitor.Wait releases the lock while blocked and takes it back
                            // before returning; another waiter may have taken the item first,
                            // hence the queue check.
                            Monitor.Wait(this, Timeout.Infinite);
                            if (this.m_ReadyQueue.Count > 0)
                            {
                                item = this.m_ReadyQueue.Dequeue();
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }

            //No object available for use.
            return item;
        }

        public void ReleaseObject(Object Item)
        {
            if (Item != null)
            {
                // If the thread pool refuses the work item, the instance is recycled on this
                // thread instead.
                if (this.m_AsyncRecycling)
                {
                    if (ThreadPool.QueueUserWorkItem(this.m_AsyncRecycleCallback, Item)) return;
                }

                Recycle(Item);
            }
        }

        /// <summary>
        /// Clears only the idle queue and marks the entry disposed; instances already handed out
        /// are not tracked.
        /// </summary>
        public void Dispose()
        {
            Monitor.Enter(this);
            try
            {
                if (!this.m_Disposed)
                {
                    this.m_ReadyQueue.Clear();
                    this.m_Disposed = true;
                    GC.SuppressFinalize(this);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }

    /// <summary>
    /// A registry of pool entries kept in m_Types sorted by Signature; every insertion re-sorts the
    /// list so that BinarySearch stays valid.
    /// </summary>
    public class ObjectPool
    {
        /// <summary>
        /// A process-wide registry exposed through Global; other ObjectPool instances are
        /// independent of it.
        /// </summary>
        private static ObjectPool m_GlobalPool = new ObjectPool();
        private Boolean m_AutoRegister;
        /// <summary>
        /// Compares either a PooledObjectType or a boxed Int64 signature, so BinarySearch can
        /// search the list with a raw key instead of a built entry.
        /// </summary>
        private class TypeComparer : IComparer 
        {
            public Int32 Compare(Object x, Object y)
            {
                Int64 xSig = (x is PooledObjectType) ? ((PooledObjectType)x).Signature : ((Int64)x);
                Int64 ySig = (y is PooledObjectType) ? ((PooledObjectType)y).Signature : ((Int64)y);

                return xSig < ySig ? -1 : xSig > ySig ? 1 : 0;
            }
        }

        private ArrayList m_Types = new ArrayList();
        private TypeComparer m_TypeComparer = new TypeComparer();

        public static ObjectPool Global
        {
            get { return m_GlobalPool; }
        }

        public ObjectPool()
        {
        }

        public Boolean AutoRegisterTypes
        {
            get { return this.m_AutoRegister; }
            set { this.m_AutoRegister = value; }
        }

        public PooledObjectType RegisterType(System.Type ObjectType)
        {
            return RegisterType(ObjectType, null, null);
        }

        public PooledObjectType RegisterType(System.Type ObjectType, Object[] ConstructorParameters)
        {
            return RegisterType(ObjectType, null, ConstructorParameters);
        }

        public PooledObjectType RegisterType(System.Type ObjectType, string recycleMethod, Object[] ConstructorParameters)
        {
            if (ObjectType == null) throw new ArgumentNullException("ObjectType");
            PooledObjectType foundType = null;
            lock (this.m_Types)
            {
                // A non-negative index means an entry with this type handle already exists.
                if (this.m_Types.BinarySearch(ObjectType.TypeHandle.Value.ToInt64(), this.m_TypeComparer) >= 0)
                {
                    throw new InvalidOperationException("Type '" + ObjectType.Name + "\x27 is already registered");
                }

                // The entry is built inside the lock, so an exception from its constructor leaves
                // the list unchanged.
                foundType = new PooledObjectType(ObjectType, recycleMethod, ConstructorParameters);
                this.m_Types.Add(foundType);
                this.m_Types.Sort(this.m_TypeComparer);
            }

            return foundType;
        }

        public void RegisterType(PooledObjectType ObjectType)
        {
            if (ObjectType == null) throw new ArgumentNullException("ObjectType");
            lock (this.m_Types)
            {
                if (this.m_Types.BinarySearch(ObjectType.Signature, this.m_TypeComparer) >= 0)
                {
                    throw new InvalidOperationException("Type '" + ObjectType.BaseType.Name + "\x27 is already registered");
                }

                this.m_Types.Add(ObjectType);
                this.m_Types.Sort(this.m_TypeComparer);
            }

        }

        public void UnregisterType(System.Type ObjectType)
        {
            if (ObjectType == null) throw new ArgumentNullException("ObjectType");

            PooledObjectType foundType;
            Int32 index;

            lock (this.m_Types)
            {
                index = this.m_Types.BinarySearch(ObjectType.TypeHandle.Value.ToInt64(), this.m_TypeComparer);
                if (index < 0) throw new ArgumentException("Type '" + ObjectType.Name + "\x27 is not registered", "ObjectType");
                foundType = (PooledObjectType)this.m_Types[index];
                this.m_Types.RemoveAt(index);
            }

            // Disposal happens after the lock is released, once the entry can no longer be reached
            // through this registry.
            foundType.Dispose();
            
        }

        public PooledObjectType this[System.Type ObjectType]
        {
            get
            {
                Int32 index;
                lock (this.m_Types)
                {
                    index = this.m_Types.BinarySearch(ObjectType.TypeHandle.Value.ToInt64(), this.m_TypeComparer);
                    if (index >= 0) return (PooledObjectType)this.m_Types[index];

                    // With AutoRegisterTypes on, an unknown type is registered with defaults;
                    // RegisterType locks m_Types again, which a C# lock allows on the same thread.
                    if (this.m_AutoRegister)
                    {
                        return RegisterType(ObjectType);
                    }
                }
                return null;
            }
        }

        public Object GetObject(System.Type ObjectType)
        {
            return GetObject(ObjectType, false);
        }

        public Object GetObject(System.Type ObjectType, Boolean Wait)
        {
            PooledObjectType foundType;
            Int32 index;

            lock (this.m_Types)
            {
                index = this.m_Types.BinarySearch(ObjectType.TypeHandle.Value.ToInt64(), this.m_TypeComparer);
                if (index < 0)
                {
                    if (this.m_AutoRegister)
                        foundType = RegisterType(ObjectType);
                    else
                        throw new ArgumentException("Type '" + ObjectType.Name + "\x27 is not registered", "ObjectType");
                }
                else
                {
                    foundType = (PooledObjectType)this.m_Types[index];
                }
            }

            // The entry's GetObject runs outside the registry lock, so a caller waiting on one
            // type does not hold up lookups for other types.
            return foundType.GetObject(Wait);
        }

        public void ReleaseObject(Object Item)
        {
            PooledObjectType foundType;
            Int32 index;
            if (Item != null)
            {
                lock (this.m_Types)
                {
                    // The lookup uses the item's exact runtime type, so an instance of a subclass
                    // of a registered type is rejected unless that subclass is registered too.
                    index = this.m_Types.BinarySearch(Item.GetType().TypeHandle.Value.ToInt64(), this.m_TypeComparer);
                    if (index < 0) throw new ArgumentException("Type '" + Item.GetType().Name + "\x27 is not registered", "ObjectType");
                    foundType = (PooledObjectType)this.m_Types[index];
                }
                foundType.ReleaseObject(Item);
            }                
        }
    }
}
