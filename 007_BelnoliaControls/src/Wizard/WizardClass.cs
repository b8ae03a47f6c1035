using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace Belnolia.Controls.Wizard
{
    public delegate void WizardStartProcessEventHandler();
    public delegate void WizardPanelShowEventHandler(int panelId);

    public class WizardClass
    {
        /// <summary>
        /// List off all panels managed by the wizard
        /// </summary>
        List<Control> m_PanelList = new List<Control>();
        /// <summary>
        /// Index of the current panel displayed
        /// </summary>
        private int m_CurrentPanelIndex = -1;
        /// <summary>
        /// Index of the finish panel (none by default)
        /// </summary>
        private int m_FinishPanelIndex = -1;
        /// <summary>
        /// Parent control that receives the wizard panels
        /// </summary>
        Control m_ParentControl = null;
        /// <summary>
        /// Next button control
        /// </summary>
        Button m_ButtonNext = null;
        /// <summary>
        /// Previous button control
        /// </summary>
        Button m_ButtonPrevious = null;
        /// <summary>
        /// Finish button control
        /// </summary>
        Button m_ButtonFinish = null;

        /// <summary>
        /// Event that the wizard fires when the Finish button is clicked 
        /// </summary>
        public event WizardStartProcessEventHandler StartProcessEvent;
        /// <summary>
        /// Event that the wizard fires when a new panel is displayed
        /// </summary>
        public event WizardPanelShowEventHandler ShowPanelEvent;

        /// <summary>
        /// Call the StartProcess event
        /// </summary>
        internal void OnStartProcess()
        {
            // Any exception from a StartProcess handler is swallowed, so a failing handler cannot
            // stop the wizard, and the caller is never told of it.
            try
            {
                if (StartProcessEvent != null) StartProcessEvent();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Call the ShowPanel event
        /// </summary>
        internal void OnShowPanel(int panelId)
        {
            // Exceptions from ShowPanel handlers are swallowed in the same way; the panel stays
            // shown.
            try
            {
                if (ShowPanelEvent != null) ShowPanelEvent(panelId);
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Wizard class constructor
        /// </summary>
        public WizardClass()
        {
        }

        /// <summary>
        /// Wizard class constructor with command buttons definition
        /// </summary>
        /// <param name="btnNext">Next button control</param>
        /// <param name="btnPrevious">Previous button control</param>
        /// <param name="btnFinish">Finish button control</param>
        public WizardClass(Button btnNext, Button btnPrevious, Button btnFinish)
        {
            m_ButtonNext = btnNext;
            m_ButtonPrevious = btnPrevious;
            m_ButtonFinish = btnFinish;

            // add this controls click events
            m_ButtonNext.Click += new EventHandler(this.ButtonNext_Click);
            m_ButtonPrevious.Click += new EventHandler(this.ButtonPrevious_Click);
            m_ButtonFinish.Click += new EventHandler(this.ButtonFinish_Click);
            // Called once here, before any panel has been added, so at index -1 all three buttons
            // start off.
            SetButtons();
        }

        /// <summary>
        /// The parent control that receives the wizard panels
        /// </summary>
        public Control ParentControl
        {
            get { return m_ParentControl; }
            set { m_ParentControl = value; }
        }

        /// <summary>
        /// Get the panel list attached to the wizard
        /// </summary>
        public Control[] PanelList
        {
            // Returns a copy; adding to or changing this array leaves the wizard's own list as it
            // is.
            get { return m_PanelList.ToArray(); }
        }

        /// <summary>
        /// Get current panel index
        /// </summary>
        public int CurrentPanelIndex
        {
            get { return m_CurrentPanelIndex; }
        }

        /// <summary>
        /// Get the finish panel index
        /// </summary>
        public int FinishPanelIndex
        {
            get { return m_FinishPanelIndex; }
        }

        /// <summary>
        /// Next button control
        /// </summary>
        public Button ButtonNext
        {
            get { return m_ButtonNext; }
        }

        /// <summary>
        /// Previous button control
        /// </summary>
        public Button ButtonPrevious
        {
            get { return m_ButtonPrevious; }
        }

        /// <summary>
        /// Finish button control
        /// </summary>
        public Button ButtonFinish
        {
            get { return m_ButtonFinish; }
        }

        /// <summary>
        /// Start the wizard with the first panel
        /// </summary>
        /// <returns>The resulting Index of the displayed panel</returns>
        public int Start()
        {
            if (m_ParentControl == null)
                return -1;

            if (m_PanelList.Count <= 0)
                return -1;

            // Only an index past the end is rejected. A negative index passes, so Start also works
            // before any panel has been shown.
            if (m_CurrentPanelIndex >= m_PanelList.Count)
                return -1;

            // The index is -1 until the first panel is shown; there is nothing to remove then.
            if (m_CurrentPanelIndex >= 0)
            {
                // Removes the shown panel only if the host still holds it, so removing it
                // elsewhere does not throw here.
                if (m_ParentControl.Controls.Contains(m_PanelList[m_CurrentPanelIndex]))
                    m_ParentControl.Controls.Remove(m_PanelList[m_CurrentPanelIndex]);
            }

            m_CurrentPanelIndex = 0;

            // PanelList builds a new array on each read; the control added is the same one indexed
            // in the list below.
            m_ParentControl.Controls.Add(this.PanelList[m_CurrentPanelIndex]);
            // Fill makes the panel take the whole host area.
            m_PanelList[m_CurrentPanelIndex].Dock = DockStyle.Fill;
            SetButtons();

            // Handlers get the new index after the buttons are already set for it.
            OnShowPanel(m_CurrentPanelIndex);
            return m_CurrentPanelIndex;
        }
                
        /// <summary>
        /// Pass the the next panel
        /// </summary>
        /// <returns>The resulting Index of the displayed panel</returns>
        public int NextPanel()
        {
            if (m_ParentControl == null)
                return -1;

            if (m_PanelList.Count <= 0)
                return -1;

            if (m_CurrentPanelIndex >= m_PanelList.Count)
                return -1;

            if (m_CurrentPanelIndex >= 0)
            {
                if (m_ParentControl.Controls.Contains(m_PanelList[m_CurrentPanelIndex]))
                    m_ParentControl.Controls.Remove(m_PanelList[m_CurrentPanelIndex]);
            }

            // There is no upper bound check after the step; NextPanel should only be reached while
            // Next is enabled.
            m_CurrentPanelIndex++;

            m_ParentControl.Controls.Add(this.PanelList[m_CurrentPanelIndex]);
            m_PanelList[m_CurrentPanelIndex].Dock = DockStyle.Fill;
            SetButtons();

            OnShowPanel(m_CurrentPanelIndex);
            return m_CurrentPanelIndex;

        }

        /// <summary>
        /// Pass the the previous panel
        /// </summary>
        /// <returns>The resulting Index of the displayed panel</returns>
        public int PreviousPanel()
        {
            if (m_ParentControl == null)
                return -1;

            if (m_PanelList.Count <= 0)
                return -1;

            if (m_CurrentPanelIndex >= m_PanelList.Count)
                return -1;

            if (m_CurrentPanelIndex >= 0)
            {
                if (m_ParentControl.Controls.Contains(m_PanelList[m_CurrentPanelIndex]))
                    m_ParentControl.Controls.Remove(m_PanelList[m_CurrentPanelIndex]);
            }

            // There is no lower bound check after the step; PreviousPanel should only be reached
            // while Previous is enabled.
            m_CurrentPanelIndex--;

            m_ParentControl.Controls.Add(this.PanelList[m_CurrentPanelIndex]);
            m_PanelList[m_CurrentPanelIndex].Dock = DockStyle.Fill;
            SetButtons();

            OnShowPanel(m_CurrentPanelIndex);
            return m_CurrentPanelIndex;
        }

        /// <summary>
        /// Finish the wizard and pass to the finish panel
        /// </summary>
        public void FinishPanel()
        {
            if (m_ParentControl == null)
                return;

            if (m_PanelList.Count <= 0)
                return;

            if (m_CurrentPanelIndex >= m_PanelList.Count)
                return;

            if (m_CurrentPanelIndex >= 0)
            {
                if (m_ParentControl.Controls.Contains(m_PanelList[m_CurrentPanelIndex]))
                    m_ParentControl.Controls.Remove(m_PanelList[m_CurrentPanelIndex]);
            }

            // Moves one step forward, so this must be called from the panel just before the finish
            // panel to land on it.
            m_CurrentPanelIndex++;

            m_ParentControl.Controls.Add(this.PanelList[m_CurrentPanelIndex]);
            m_PanelList[m_CurrentPanelIndex].Dock = DockStyle.Fill;
            // Buttons stay off while the start handlers run, so clicks made meanwhile cannot move
            // the wizard.
            DisableButtons();
            // Pumps pending messages so the finish panel is drawn before the start handlers run on
            // the same thread.
            Application.DoEvents();

            OnShowPanel(m_CurrentPanelIndex);
            OnStartProcess();
            // After the handlers return, the buttons are set again for the finish panel. None of
            // the three rules match there, so Previous is the only one that can turn on.
            SetButtons();
        }

        /// <summary>
        /// Set all buttons disabled
        /// </summary>
        private void DisableButtons()
        {
            if (m_ButtonNext != null)
                m_ButtonNext.Enabled = false;
            if (m_ButtonPrevious != null)
                m_ButtonPrevious.Enabled = false;
            if (m_ButtonFinish != null)
                m_ButtonFinish.Enabled = false;
        }

        /// <summary>
        /// Enable or disable buttons including rules
        /// </summary>
        private void SetButtons()
        {   
            if (m_ButtonPrevious != null)
            {
                if (m_CurrentPanelIndex > 0)
                    m_ButtonPrevious.Enabled = true;
                else
                    m_ButtonPrevious.Enabled = false;
            }

            if (m_ButtonNext != null)
            {
                // Next is enabled only when a later panel exists, a panel is shown, and the
                // current panel is not the one just before the finish panel. With four panels and
                // the finish panel at index 3, Next is on at 0 and 1 and off at 2.
                if (m_PanelList.Count > (m_CurrentPanelIndex + 1) && m_CurrentPanelIndex >= 0 && m_CurrentPanelIndex != (m_FinishPanelIndex - 1))
                    m_ButtonNext.Enabled = true;
                else
                    m_ButtonNext.Enabled = false;
            }
            
            if (m_ButtonFinish != null)
            {
                // Finish is enabled only on the panel right before the finish panel. With no
                // finish panel the index is -1, so this matches -2 and Finish stays off.
                if (m_CurrentPanelIndex == (m_FinishPanelIndex - 1))
                    m_ButtonFinish.Enabled = true;
                else
                    m_ButtonFinish.Enabled = false;
            }
        }

        /// <summary>
        /// Add panel to the list
        /// </summary>
        /// <param name="panel">Panel to add</param>
        public void AddPanel(Control panel)
        {
            m_PanelList.Add(panel);
        }

        /// <summary>
        /// Add finish panel to the list
        /// </summary>
        /// <param name="panel">Finish panel to add</param>
        public void AddFinishPanel(Control panel)
        {
            m_PanelList.Add(panel);
            // Records the position of the panel just added. IndexOf returns the first match, so a
            // panel added twice keeps the earlier index.
            m_FinishPanelIndex = m_PanelList.IndexOf(panel);
        }

        /// <summary>
        /// Click event of the Next button
        /// </summary>
        /// <param name="sender">Next button</param>
        /// <param name="e">Button click event args</param>
        internal void ButtonNext_Click(object sender, EventArgs e)
        {
            NextPanel();
        }

        /// <summary>
        /// Click event of the Previous button
        /// </summary>
        /// <param name="sender">Previous button</param>
        /// <param name="e">Button click event args</param>
        internal void ButtonPrevious_Click(object sender, EventArgs e)
        {
            PreviousPanel();
        }

        /// <summary>
        /// Click event of the Finish button
        /// </summary>
        /// <param name="sender">Finish button</param>
        /// <param name="e">Button click event args</param>
        internal void ButtonFinish_Click(object sender, EventArgs e)
        {
            FinishPanel();
        }
    }
}
