/*
 * Holds one task's data: an id, an action text, the delegate to run with its parameter, the id of
 * the task that follows, and a result state; the class stores these but never calls the delegate.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Security;

namespace Belnolia.Controls.TaskRunner
{
    /// <summary>
    /// Takes one untyped argument and returns nothing, so a task's outcome has to be recorded
    /// elsewhere, such as in TaskResult.
    /// </summary>
    public delegate void TaskFunction(Object parameter);
	
	public class TaskItem
	{
		public enum TaskResults
		{
			None,
			Running,
			Failed,
			Success
		};

		string m_Id;
		string m_Action;
		TaskFunction m_Task;
		Object m_TaskParameter;
		string m_NextTaskId;
		/// <summary>
		/// Starts at None and this class never changes it; only callers using the setter move it
		/// on.
		/// </summary>
		TaskResults m_TaskResult = TaskResults.None;

		/// <summary>
		/// Leaves every field but the result null until the properties set them.
		/// </summary>
		public TaskItem()
		{

		}
		public TaskItem(string action, TaskFunction fn, Object fnParameter)
		{
			// Sets both the id and the next task id to the string "-1".
			Init("-1", action, "-1", fn, fnParameter);
		}

		public TaskItem(string id, string action, string nextTaskId, TaskFunction fn, Object fnParameter)
		{
			Init(id, action, nextTaskId, fn, fnParameter);
		}

		void Init(string id, string action, string nextTaskId, TaskFunction fn, Object fnParameter)
		{
			m_Id = id;
			m_Action = action;
			m_NextTaskId = nextTaskId;
			m_Task = fn;
			m_TaskParameter = fnParameter;
		}

		public string Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		public string Action
		{
			get { return m_Action; }
			set { m_Action = value; }
		}

		public TaskFunction Task
		{
			get { return m_Task; }
			set { m_Task = value; }
		}

		public Object TaskParameter
		{
			get { return m_TaskParameter; }
			set { m_TaskParameter = value; }
		}

		public string NextTaskId
		{
			get { return m_NextTaskId; }
			set { m_NextTaskId = value; }
		}

		public TaskResults TaskResult
		{
			get { return m_TaskResult; }
			set { m_TaskResult = value; }
		}

	}
}
