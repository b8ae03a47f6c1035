using System;

namespace ZalriRex.Tools.Collections {
  /// <summary>
  ///   Marks a class or struct as being a type that can be pooled.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
  public sealed class PooledObjectAttribute : Attribute {
      #region Private Fields
      private int m_MinInstances;
      private int m_MaxInstances;
      private string m_RecycleMethod;
      #endregion

      #region Construction
      /// <summary>
      /// Defaults: no minimum, no maximum (-1), no recycle method.
      /// </summary>
      public PooledObjectAttribute() {
          MinInstances = 0;
          MaxInstances = -1;
          RecycleMethod = null;
      }
      #endregion

      #region Public Properties
      /// <summary>
      ///   Number of instances to always keep available within the pool.
      /// </summary>
      public int MinInstances {
          get {
              return m_MinInstances;
          }
          set {
              m_MinInstances = value;
              // Raising the minimum above a positive maximum lifts the maximum with it, e.g. max 5
              // then min 8 gives max 8. An unlimited maximum (-1) is left alone.
              if( m_MaxInstances > 0 && m_MaxInstances < m_MinInstances ) m_MaxInstances = m_MinInstances;
          }
      }

      /// <summary>
      ///   Maximum number of instances to hold within the pool. Zero is treated as no limit (-1).
      /// </summary>
      public int MaxInstances {
          get {
              return m_MaxInstances;
          }
          set {
              m_MaxInstances = value;
              if( m_MaxInstances == 0 ) m_MaxInstances = -1;
              // Lowering a positive maximum below the minimum pulls the minimum down, e.g. min 8
              // then max 5 gives min 5, so min never exceeds a positive max whichever order the
              // named arguments are set in.
              if( m_MaxInstances > 0 && m_MinInstances > m_MaxInstances ) m_MinInstances = m_MaxInstances;
          }
      }

      /// <summary>
      ///   Name of the method to use for periodic recycle calls. An empty name is treated as null,
      ///   meaning no periodic recycling.
      /// </summary>
      public string RecycleMethod {
          get {
              return m_RecycleMethod;
          }
          set {
              m_RecycleMethod = value;
              if( m_RecycleMethod != null && m_RecycleMethod.Length == 0 ) m_RecycleMethod = null;
          }
      }
      #endregion
  }
}
