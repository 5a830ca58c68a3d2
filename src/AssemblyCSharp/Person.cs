/*
 * Tracks one user on the map, either the local user or another, and ties a world location to a
 * marker GameObject, a PersonLabel and a HideIfBehindTerrain. UpdateLocation publishes the local
 * user's location when broadcasting is on. It then converts the location to model space and moves
 * or shows the marker and label only inside the map. SetMyPersonMarker must run before
 * SetMyPersonLabel, Highlight, GetPopUp and OnSharedLocationCameIn, which all read the marker
 * object. Highlight and SetMaterials choose among four marker materials by highlight state and the
 * controller's faded flag.
 */
#define DALVOLIX_DEV

using UnityEngine;
using System;
using AssemblyCSharp;


namespace AssemblyCSharp
{
    [System.Serializable()]
	public class Person : IUpdateableLocation, ISelectableObject, IEditableObject
	{
		[HideInInspector]
		public GameObject myPersonLabel;
		
		[HideInInspector]
		public GameObject personMarker;

        // used to facilitate collaborate wayfinding
		[HideInInspector]
        public bool userEnabledReceivingFromThisPerson;

        public DateTime latestBroadcastDate;
        [HideInInspector]
        public string broadcastingDisplayStatus = string.Empty;
        public string parseUserId = string.Empty;   // used by Parse server to internally identify who this person is
        public string pubnubUserId = string.Empty;
        
        // the GameObject that will represent my marker on the map.
        GameObject goSymbol = null;
        
        // the materials to be set on my Marker, given the state.
        public Material matNormal;
        public Material matSelected;
        public Material matFadedNormal;
        public Material matFadedSelected;

        // the materials to be set on any other person marker, given the state.
        Material matOtherNormal;
        Material matOtherHighlight;

        public bool isMe;
        public FPUser fpUser;
        public ILocationProvider locationProvider;
        /// <summary>
        /// Null until UpdateLocation is given a location.
        /// </summary>
        WorldLocation location;
        bool isActive;
        public bool Enabled;
        public string Name;
        Vector3 modelLocation;
        /// <summary>
        /// Last model position stored; UpdateLocation skips its work when the new position equals
        /// it.
        /// </summary>
        Vector3 storedModelLocation;
        GameObject marker;
        PersonLabel label;
        HideIfBehindTerrain hider;
        Renderer markerRenderer;
        Material markerMaterial;
        [HideInInspector]
        public float lastMarkerPosUpdatedTime;
        float distance;
        
		/// <summary>
		/// Leaves fpUser null, so GetName needs it set first.
		/// </summary>
		public Person() { }
		
		// constructor passed username
		public Person(string name, bool paramIsMe, FPUser paramFPUser, string paramParseUserId)
		{
			Name = name;
            this.fpUser = paramFPUser;
            this.parseUserId = paramParseUserId;
            this.isMe = paramIsMe;
        }
        
        /// <summary>
        /// The marker must already be set, because the hider is read from it. A null label is
        /// ignored; otherwise the PersonLabel is initialised with this person and the label object
        /// is handed to the hider.
        /// </summary>
        public void SetMyPersonLabel(GameObject personLabel) {
            if (personLabel != null)
            {
                this.myPersonLabel = personLabel;
                
                label = personLabel.GetComponent<PersonLabel>();
                label.Initialise(this);
                
                hider = marker.GetComponent<HideIfBehindTerrain>();
                hider.myPersonLabel = this.myPersonLabel;
            }
        }
        
        /// <summary>
        /// The three fields all refer to the one marker, and the marker's controller gets this
        /// person so it can reach back to it.
        /// </summary>
        public void SetMyPersonMarker(GameObject paramPersonMarker)
        {   // set everything - public, private
            // these should now all refer to the same place
            // still a bit confusing, but let's adopt using this.personMarker as standard
            this.personMarker = paramPersonMarker;
            this.marker = paramPersonMarker;
            this.goSymbol = paramPersonMarker;
            
            hider = marker.GetComponent<HideIfBehindTerrain>();
            
            MapSymbolControllerPersonMarker mscpm = goSymbol.GetComponent<MapSymbolControllerPersonMarker>();
            mscpm.myPerson = this;

            return;
        }

        public bool Highlighted { get; set; }
        
        public WorldLocation Location
        {
            get
            {
                return location;
            }
        }
        
        public bool IsActive
        {
            get
            {
                return isActive;
            }
        }
        
        /// <summary>
        /// False until a marker with a hider exists; after that it follows the hider.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                bool isVisible = false;
                
                if (hider != null)
                {
                    isVisible = hider.Visible;
                }
                
                return isVisible;
            }
        }
        
        /// <summary>
        /// Only for other users: re-links the controller and switches back to the non-faded
        /// material, then lets the controller handle the faded state. If highlighted, it re-formats
        /// the popup at the marker's current position.
        /// </summary>
        public void OnSharedLocationCameIn() {
            lastMarkerPosUpdatedTime = Time.time;
            
            if (!isMe) { // if it is about someone else
                lastMarkerPosUpdatedTime = Time.time;
                
                MapSymbolControllerPersonMarker mscpm = 
                    goSymbol.GetComponent<MapSymbolControllerPersonMarker>();
                mscpm.myPerson = this;
                
                mscpm.SetNotFadedMaterial();
                mscpm.TriggerDisplayFadedState();
                
                Debug.Log("UpdateMarkerPosition()");

                // update where the popup is, if need be
                if (this.Highlighted) {

                    Debug.Log ("FORMAT PERSON POPUP");
                    IPopUp personPopUp = Terrascope.Instance.PeopleManager.PopUp;
                    personPopUp.Format(this.goSymbol.transform.position, this);
                }
            }
        }
        
        public void UpdateLocation(WorldLocation worldLocation)
        {
            // Publishing comes before the null and unchanged-position checks, so every non-null
            // location is sent even when the marker does not move.
            if (this.isMe && worldLocation != null && UserSettings.LocationBroadcastingEnabled) {

				PubnubLocationSharingController.instance.PrepPubnubForUser();
				
                PubnubLocationSharingController.instance.PublishLocation(worldLocation);
            }
                    
            
            
            location = worldLocation;
            
            if (location == null)
            {
                return;
            }
            
            // Latitude and longitude go to the overload that takes no terrain or map data.
            modelLocation = CoordinateGeometry.WorldToModel((double)location.Latitude, (double)location.Longitude, false);

            
            // storedModelLocation only changes when a label exists, so without one every call
            // repositions the marker.
            if (modelLocation == storedModelLocation)
            {
                return;
            }

            if (label != null)
            {
                storedModelLocation = modelLocation;
            }
            
            // In test mode, with a hider present, ForceUpdate runs on each position change.
            if (UserSettings.TestModeEnabled && hider)
            {   
                hider.ForceUpdate();
            }
            
            UpdateMarkerPosition();
        }
        
        /// <summary>
        /// Each part is null-checked, so this may be called before the marker or label are set; the
        /// PersonLabel component and the label GameObject are both switched.
        /// </summary>
        public void Activate(bool on)
        {
            isActive = on;
            
            if (marker)
            {
                marker.SetActive(on);
            }
            
            if (label != null)
            {
                label.Activate(on);
            }
            
            if (myPersonLabel != null)
            {
                myPersonLabel.SetActive(on);  // This is the asset name (e.g. OverlayLabelPerson(Clone)), not the person label which is stored above as a reference to PersonLabel.cs
            }
        }
        
        private void UpdateMarkerPosition()
        {
            // Inside the map the person is shown only when Enabled, and the marker and label move
            // to the new position; outside, it is hidden if currently active.
            if (Terrascope.Instance.TerrainManager.IsInMap(modelLocation.x, modelLocation.z))
            {
                if (Enabled && !isActive)
                {
                    Activate(true);
                }
                
                if (marker != null)
                {
                    marker.transform.position = modelLocation;
                }
                
                if (label != null)
                {
                    label.UpdatePosition(modelLocation);
                }
            }

            else if (isActive)
            {
                Activate(false);
            }
        }

        public float Distance
        {
            get
            {
                return distance;
            }
            set
            {
                distance = value;
            }
        }

        /// <summary>
        /// Compares on x and z only and divides the distance by 4 first: 40 units apart gives 10,
        /// which a threshold of 12 accepts, storing 10 in both the out value and Distance.
        /// </summary>
        public bool IsWithinDistance(Vector3 target, float thresholdDistance, out float distance)
        {
            // A hidden person reports 1000000 and false; a visible one out of range reports 0 and
            // leaves Distance unchanged.
            if (IsVisible == false)
            {
                distance = 1000000f;
                return false;
            }

            distance = 0.0f;
            bool withinDistance = false;
            Vector2 vec2Dtarget = new Vector2(target.x, target.z);
            Vector2 vec2DmodelLocation = new Vector2(modelLocation.x, modelLocation.z);
            float dist = Vector2.Distance(vec2DmodelLocation, vec2Dtarget);
            dist /= 4.0f;
            if (dist < thresholdDistance)
            {
                withinDistance = true;
                distance = dist;
                this.distance = dist;
            }

            return withinDistance;
        }

        public void Highlight(bool on)
        {
            this.Highlighted = on;
            
        	MapSymbolControllerPersonMarker mscpm = goSymbol.GetComponent<MapSymbolControllerPersonMarker>();
            mscpm.myPerson = this;
            // Material is chosen by highlight state and the controller's faded flag: highlighted
            // and faded gives matFadedSelected, while not highlighted and not faded gives
            // matNormal.
            if(on)
            {   if(mscpm.usingFadedMaterial) {
                    mscpm.markerPinRenderer.material = matFadedSelected;
                    } else { mscpm.markerPinRenderer.material = matSelected;}
            }
            else
            {   if(mscpm.usingFadedMaterial) {
                    mscpm.markerPinRenderer.material = matFadedNormal;
                    } else { mscpm.markerPinRenderer.material = matNormal;}
            }
        }

        /// <summary>
        /// On each call, formats the PeopleManager's PopUp for this person at the marker's position
        /// and returns it.
        /// </summary>
        public IPopUp GetPopUp()
        {
            Debug.Log ("FORMAT PERSON POPUP");
            IPopUp personPopUp = Terrascope.Instance.PeopleManager.PopUp;
            personPopUp.Format(this.goSymbol.transform.position, this);
            return personPopUp;
        }
        
        public void SetMaterials(Material paramMatNormal, Material paramMatSelected, Material paramMatFadedNormal, Material paramMatFadedSelected)
        {
            this.matNormal = paramMatNormal;
            this.matSelected= paramMatSelected;
            this.matFadedNormal= paramMatFadedNormal;
            this.matFadedSelected = paramMatFadedSelected;
            
            // Applies matNormal at once if a marker exists, whatever the current highlight or
            // faded state.
            if (goSymbol)
            {
        	    MapSymbolControllerPersonMarker mscpm = goSymbol.GetComponent<MapSymbolControllerPersonMarker>();
                mscpm.markerPinRenderer.material = matNormal;
            }
        }
        /// <summary>
        /// Returns the FPUser's Id rather than the Name field.
        /// </summary>
        public string GetName()
        {
            return this.fpUser.Id;
        }
        public bool IsDataValid(bool alsoCheckId = false) {
			Debug.LogError ("This method is not implemented");
			return false;
		}
	}
}
