/*
 * Editor item for a custom face-plate property that hands editing off over the event aggregator
 * instead of opening a window itself. A button click publishes the current value with this item's
 * ID and the project ID. The result comes back through a return event that every subscribed item
 * receives, and only the item whose ID matches takes the new value. SubscribeEvents must be called
 * after the container has injected EventAggregator.
 */
using System;
using System.ComponentModel;
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Core;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace IS.Controls
{
    public class ISPropertyGridItemCustomFacePlate : ISPropertyGridItemFacePlateBase
    {
        Guid _ID;
        public Project Project { get; set; }

        /// <summary>
        /// Gets or sets dependency injection container.
        /// </summary>
        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        /// <summary>
        /// Gets or sets event aggregator object.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Pairs published show requests with returned results; the setter passes "ID" to OnChange
        /// only when the value actually differs.
        /// </summary>
        public Guid ID 
        { 
            get
            {
                return this._ID;
            }
            set
            {
                if (this._ID == value)
                    return;

                this._ID = value;
                this.OnChange("ID");
            }
        
        }

        bool _DeleteButtonClicked;
        public bool DeleteButtonClicked
        {
            get
            {
                return _DeleteButtonClicked;
            }
            set
            {
                if (_DeleteButtonClicked == value)
                    return;

                _DeleteButtonClicked = value;
                this.OnChange("DeleteButtonClicked");
            }
        }

        public override void ISPropertyGridItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "ButtonClicked")
            {
                if (this.EventAggregator != null)
                {
                    // Project must be set before a click, since its ProjectID is read here; the
                    // grid sets it when it creates the item.
                    this.EventAggregator.GetEvent<AOTShowCustomFacePlateEvent>().Publish(new AOTShowCustomFacePlateEventArgs { FacePlateCustomValue = this.Value, ID = this.ID, ProjectID = this.Project.ProjectID });
                }
            }
            else if (e.PropertyName == "DeleteButtonClicked")
            {
                // Delete keeps the face-plate object and only clears its FacePlateContent; nothing
                // happens if Value is not a FacePlate_Custom.
                FacePlate_Custom facePlateCustom = this.Value as FacePlate_Custom;
                if (facePlateCustom != null)
                    facePlateCustom.FacePlateContent = null;
            }
        }

        public void SubscribeEvents()
        {
            if (this.EventAggregator == null)
            {
                return;
            }

            this.EventAggregator.GetEvent<AOTReturnCustomFacePlateEvent>().Subscribe(ReturnCustomFacePlate);
        }

        public void ReturnCustomFacePlate(AOTReturnCustomFacePlateEventArgs args)
        {
            // With two custom items A and B both subscribed, a result carrying B's ID changes only
            // B. If the payload is not a FacePlate_Custom, Value becomes null.
            if (args.ID.Equals(this.ID))
            {
                this.Value = args.FacePlateCustomValue as FacePlate_Custom;
            }
        }
    }
}
