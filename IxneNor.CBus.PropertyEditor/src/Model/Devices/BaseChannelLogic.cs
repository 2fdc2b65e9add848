/*
 * Holds a channel's logic settings: four group association flags, a logic function number and a
 * collection for function choices. The flag setters call RaiseConnectedPropertyChangeFor, and this
 * class's GetConnectedPropertiesNameList maps each flag to LogicFunction and
 * IsLogicFunctionEnabled, so those two are re-notified whenever a flag is set. LogicFunction
 * counts as enabled only while at least one flag is true. Modification is reported to the parent
 * device.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using DynamicData.Binding;
    using ReactiveUI;
    using global::IxneNor.CBus.PropertyEditor.Model;

    /// <summary>
    /// ExpandableObjectConverter lets a property grid show this object as a row that expands into
    /// its own properties.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
   public class BaseChannelLogic : BasePropertyEditorObject
	{
		protected int channelIndex;
		private bool logicga13association;
		private bool logicga14association;
		private bool logicga15association;
		private bool logicga16association;
		private int logicfunction;
		/// <summary>
		/// Set with an as cast, so it is null when the parent is not a BasePropertyEditorObject;
		/// SetIsModified dereferences it.
		/// </summary>
		protected BasePropertyEditorObject parentDevice;
		/// <summary>
		/// Starts empty and nothing in this class adds items.
		/// </summary>
		private ObservableCollectionExtended<Object> logicfunctionCollection = new ObservableCollectionExtended<Object>();

    public BaseChannelLogic(IPropertyEditorObject parentPEObject, int channelNo, bool isdimmer = false)
        {
			this.parentDevice = parentPEObject as BasePropertyEditorObject;
			this.channelIndex = channelNo;
		}

		public bool LogicGA13Association
        {
			get { return this.logicga13association; }
			set
			{
				this.SetPropertyIfChanged(ref this.logicga13association, value);
				// Runs even when SetPropertyIfChanged found the same value, so the dependent
				// properties are notified on every set.
				RaiseConnectedPropertyChangeFor("LogicGA13Association");
			}
		}

		public bool LogicGA14Association
        {
			get { return this.logicga14association; }
			set
			{
				this.SetPropertyIfChanged(ref this.logicga14association, value);
				RaiseConnectedPropertyChangeFor("LogicGA14Association");
			}
		}

		public bool LogicGA15Association
        {
			get { return this.logicga15association; }
			set
			{
				this.SetPropertyIfChanged(ref this.logicga15association, value);
				RaiseConnectedPropertyChangeFor("LogicGA15Association");
			}
		}

		public bool LogicGA16Association
        {
			get { return this.logicga16association; }
			set
			{
				this.SetPropertyIfChanged(ref this.logicga16association, value);
				RaiseConnectedPropertyChangeFor("LogicGA16Association");
			}
		}
		public int LogicFunction
        {
			get { return this.logicfunction; }
			set
			{
				this.SetPropertyIfChanged(ref this.logicfunction, value);
			}
		}


		[Browsable(false)]
		public bool IsLogicFunctionEnabled
        {
			// Has no backing field; it changes only through the flags, which is why each flag
			// lists it as a connected property.
			get { return this.GetPropertyEnabled("LogicFunction"); }
		}

		[Browsable(false)]
		public ObservableCollectionExtended<Object> LogicFunctionsCollection
        {
			get { return this.logicfunctionCollection; }
		}
		public override string ToString()
		{
			return "";
		}
		public override bool GetPropertyEnabled(string propertyname)
		{
			switch (propertyname)
			{
				case "LogicFunction":
					// All four false gives false; any one true, for example only GA15, gives true.
					return this.logicga13association || this.logicga14association || this.logicga15association || this.logicga16association;
			}
			// Names other than LogicFunction use the base rule.
			return base.GetPropertyEnabled(propertyname);
		}
		protected virtual void InitializeLogicAttributes()
        {
		}

    protected override string[] GetConnectedPropertiesNameList(string propertyName)
    {
        switch (propertyName)
        {
            case "LogicGA13Association":
            case "LogicGA14Association":
            case "LogicGA15Association":
            case "LogicGA16Association":
                // A new array is returned on each call, so callers may keep or change it.
                return new[] { "LogicFunction", "IsLogicFunctionEnabled" };
            default:
                return base.GetConnectedPropertiesNameList(propertyName);

        }
    }


    protected override void SetIsModified()
    {
        // The notification goes to the parent device, not to this object.
        this.parentDevice.RaisePropertyChanged("IsModified");
    }
}
}
