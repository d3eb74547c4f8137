/*
 * Shows in-game ads from AdManagerIga on the UI of registered states. LoadButtonIds fills a
 * location-id-to-name map from the app config, and the name's prefix decides whether a location
 * drives a GUI button, a GUI image or a scene object with a MeshRenderer. States register with
 * ChangeToState, and only the first registered one, while active, receives ads. UpdateOrdered
 * binds them once per activation after the ad manager reports initialized, and OnEvent rebinds
 * single items from AdContentMessage. Each bound target gets its texture, buttons also get a click
 * handler that opens the ad URL in a web view and counts the click, and views are counted.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Core;
using Ads;

public class StateIga : State
{
	private const string DIGA_HUD = "HudIga";
	private const string DIGA_BUTTON = "ButtonIga";
	private const string DIGA_IMAGE = "ImageIga";
	
	/// <summary>
	/// Kept in registration order; only index 0 is ever bound, so removing it with TryChangeState
	/// hands ads to the next state.
	/// </summary>
	private List<State> m_aStateReady;
	/// <summary>
	/// Assigned only by AddNodesFromGameObject when it is given a non-null object; until then the
	/// HUD refresh does nothing.
	/// </summary>
	private GameObject m_hudIgaObject;
	/// <summary>
	/// Maps LocationId to the configured Id. That Id is both the control or GameObject name and,
	/// through its prefix, the kind of target.
	/// </summary>
	private Dictionary<int, string> m_dIgaTypes;
	/// <summary>
	/// Reset on each activation so that ads are bound and impressions counted once per activation
	/// rather than every update.
	/// </summary>
	private bool m_bIgasDisplayed;
	
    public StateIga()
    {
         m_aStateReady = new List<State>();
		 m_dIgaTypes = new Dictionary<int, string>();
    }

    //---------------------------------------------------------------------------
    public override void OnActivate()
    {
        base.OnActivate();

		LoadButtonIds();
		
		m_bIgasDisplayed = false;
    }
	
    //---------------------------------------------------------------------------
	public override void UpdateOrdered()
    {
		base.UpdateOrdered();
		
	

		// Until every condition holds, the flag stays false and the check repeats on the next
		// update.
		if (!m_bIgasDisplayed 
		    && EnsureRoot<AdManagerIga>().IsInitialized
		    && (m_aStateReady.Count > 0) 
		    && (m_aStateReady[0] != null) 
		    && m_aStateReady[0].IsActive())
		{

			Magic.Gui.Unity.Controls.Control control = m_aStateReady[0].RootControl as Magic.Gui.Unity.Controls.Control;
			BindAdsToRoot(control, m_hudIgaObject, true);
			m_bIgasDisplayed = true;
			
		}
    }

	public void ChangeToState(State state)
	{
		Globals.LogCategoryTrace(LogCat.STATE, "StateIga registering: " + state.name);


		// Registering the same state twice is ignored, so it keeps its original position.
		if (m_aStateReady.Contains(state) == false)
		{			
			Globals.LogCategoryTrace(LogCat.STATE, "StateIga adding state: " + state.name);

			m_aStateReady.Add(state);
		}
	}


	public void TryChangeState(State state)
	{
		if (state != null)
		{
			// Removing a state that was never registered does nothing, and null is ignored.
			m_aStateReady.Remove(state);
		}
	}


	public void BindAdsToRoot(Magic.Gui.Unity.Controls.Control control, GameObject hudIgaObject, bool bLogImpression)
	{
		if (EnsureRoot<AdManagerIga>().IsInitialized)
		{
    		BindAdsToControls(control, bLogImpression);  
			AddNodesFromGameObject(hudIgaObject);
		}
	}

    public void LoadButtonIds()
    {
        // A missing section leaves the map unchanged.
        XmlAppSectionIgaAds file = Bitwise.AppConfig.GetSection<XmlAppSectionIgaAds>();

        if (file != null)
		{            
			foreach (XmlIgaItem item in file.IgaItems) 
			{
				if (item != null) 
				{
                    // The map is not cleared between activations. A LocationId already present
                    // keeps its first name, and the repeat is reported as an error.
                    if (!m_dIgaTypes.ContainsKey(item.LocationId))
                    {
                        m_dIgaTypes[item.LocationId] = item.Id;
                    }
                    else
                    {
                        Globals.ReportError("The Button " + item.Id + " has duplicated id " + Convert.ToString(item.LocationId));
                    }
				}
			}
        }
    }

    public void TrackAdClick(int locationId)
    {
		// Clicks for locations that were not loaded from config are ignored.
		if (m_dIgaTypes.ContainsKey(locationId))
		{
			EnsureRoot<AdManagerIga>().CountClick(locationId);
		}
    }

	//---------------------------------------------------------------------------
	public void AddNodesFromGameObject(GameObject hudIgaObject)
	{
		if (hudIgaObject == null)
		{
			return;
		}

		m_hudIgaObject = hudIgaObject;

		// Only names with the HudIga prefix are handled here; buttons and images are left to the
		// control-binding methods.
		foreach (int locationId in m_dIgaTypes.Keys) 
		{
			string name = m_dIgaTypes[locationId];
			
			if (name.StartsWith(DIGA_HUD)) 
			{
				// GameObject.Find looks up an active scene object by name.
				GameObject go = GameObject.Find(name);
				if (go == null) 
				{
					Globals.WarnCategoryMessage(LogCat.DIGA, "Can't find a defined gameobject with " + name + " in the scene");
					continue;
				}
				
				
				Texture2D texture = EnsureRoot<AdManagerIga>().GetChild(locationId);
				if (texture == null) 
				{
					// The object is hidden when the manager has no texture for its location.
					go.SetActive(false);
					Globals.WarnCategoryMessage(LogCat.DIGA, "Couldn't find a texture for button = " + m_dIgaTypes[locationId]);
					continue;
				}
				
				MeshRenderer mr = go.GetComponent<MeshRenderer>();
				// Reading material gives this renderer its own material instance, so other objects
				// sharing the material keep their texture.
				mr.material.mainTexture = texture;
			}
		}
	}
	
	//---------------------------------------------------------------------------
	public void BindAdsToControls(Magic.Gui.Unity.Controls.Control control, bool bLogImpression)
	{
        if (control == null)
        {
            return;
        }

		// Every loaded location is tried, and one without a matching control is skipped, so one
		// call covers all ad targets present under the control.
		foreach (int locationId in m_dIgaTypes.Keys) 
		{
			if (m_dIgaTypes.ContainsKey(locationId))
			{
				
			string name = m_dIgaTypes[locationId];				

			/**-- see if the type represents a button --**/
			if (name.StartsWith(DIGA_BUTTON)) 
			{
				Magic.Gui.Unity.Controls.Button button = control.GetControlById<Magic.Gui.Unity.Controls.Button>(name);
				if (button == null) 
				{
					continue;
				}
				
				/**-- Update the texture if it exists --**/
				Texture2D texture = EnsureRoot<AdManagerIga>().GetChild(locationId);
				// With no texture the button is hidden and gets no click handler or view count.
				if (texture == null) 
				{
					Globals.WarnCategoryMessage(LogCat.DIGA, "Couldn't find a texture for button = " + m_dIgaTypes[locationId]);
					button.Visible = false;
					continue;
				}			
							
				button.SetBackground(texture);
				
				// The handler below captures this copy and url, so each button opens its own ad
				// and counts the click for its own location.
				var buttonData = locationId; 		/** hold the old data **/
				
				/**-- Get the URL if any --**/
				var url = EnsureRoot<AdManagerIga>().GetClickUrl(locationId);
				
				// Without a URL, the button's existing OnClick is left as it was.
				if (!string.IsNullOrEmpty(url))
				{
					button.OnClick = delegate(Magic.Gui.Unity.Controls.Button b) { OpenAdUrl(url, buttonData); };
				}
				
				if (!button.Visible) 
					button.Visible = true;
				

				if (button.Visible)
				{
					// UpdateOrdered passes true; a caller passing false refreshes textures without
					// counting a view.
					if (bLogImpression)
						EnsureRoot<AdManagerIga>().CountView(buttonData);
				}
				
			}
			else if (name.StartsWith(DIGA_IMAGE)) 
			{
				/**-- Try assiging to an image --**/
				
				Magic.Gui.Unity.Controls.Image gimage = control.GetControlById<Magic.Gui.Unity.Controls.Image>(name);
				if (gimage == null) 
				{
					continue;
				}
				
				Texture2D texture = EnsureRoot<AdManagerIga>().GetChild(locationId); 
				if (texture == null) 
				{
					Globals.WarnCategoryMessage(LogCat.DIGA, "Couldn't find a texture for image = " + m_dIgaTypes[locationId]);
					gimage.Visible = false;
					continue;
				}

				if (!gimage.Visible)
					gimage.Visible = true;
				
				gimage.SetTexture(texture);
				
				var imageData = locationId;
				
				/** log our thing for the image **/
				if (gimage.Visible)
				{
					if (bLogImpression)
						EnsureRoot<AdManagerIga>().CountView(imageData);
				}
			}
			}
			
		}
	}

    public void BindAdResult(Magic.Gui.Unity.Controls.Control control, AdContents.AdContentItem adResult)
    {
		if (control == null)
			return;
        if (adResult == null)
        {
            return;
        }
		
		// Locations not in the config map are ignored. Unlike BindAdsToControls, a missing control
		// or texture ends the call, a missing texture is reported as an error, and the view count
		// does not depend on a flag.
		if (m_dIgaTypes.ContainsKey(adResult.LocationId))
		{
			string name = m_dIgaTypes[adResult.LocationId];                
			
			/**-- see if the type represents a button --**/
			if (name.StartsWith(DIGA_BUTTON))
			{
				Magic.Gui.Unity.Controls.Button button = control.GetControlById<Magic.Gui.Unity.Controls.Button>(name);

				if (button == null)
				{
					return;
				}
				
				/**-- Update the texture if it exists --**/
				Texture2D texture = EnsureRoot<AdManagerIga>().GetChild(adResult.LocationId);
				if (texture == null)
				{
					Globals.ReportErrorCategory(LogCat.DIGA, "Couldn't find a texture for button = " + m_dIgaTypes[adResult.LocationId] + "in state " + control.GetState().ToString());
					button.Visible = false;
					return;
				}			
							
				button.SetBackground(texture);


				/**-- Get the URL if any --**/
				var url = EnsureRoot<AdManagerIga>().GetClickUrl(adResult.LocationId);
				
				if (!string.IsNullOrEmpty(url))
				{
					// The handler captures adResult itself and reads its LocationId when clicked.
					button.OnClick = delegate(Magic.Gui.Unity.Controls.Button b) { OpenAdLink(url, adResult.LocationId); };
				}

				if (!button.Visible) 
				{
					button.Visible = true;
				}
				
				if (button.Visible)
				{
					EnsureRoot<AdManagerIga>().CountView(adResult.LocationId);
				}
			}
			
			/**--otherwise try doing an image **--*/
			if (name.StartsWith(DIGA_IMAGE))
			{
				Magic.Gui.Unity.Controls.Image image = control.GetControlById<Magic.Gui.Unity.Controls.Image>(name);

				if (image == null)
				{
					return;
				}
				
				Texture2D texture = EnsureRoot<AdManagerIga>().GetChild(adResult.LocationId); 
				if (texture == null) 
				{
					Globals.ReportErrorCategory(LogCat.DIGA, "Couldn't find a texture for image = " + m_dIgaTypes[adResult.LocationId]);
					image.Visible = false;
					return;
				}

				image.SetTexture(texture);

				if (!image.Visible)
				{
					image.Visible = true;
				}
				
				if (image.Visible)
				{
					EnsureRoot<AdManagerIga>().CountView(adResult.LocationId);
				}
			}
		}
    }

	public override void OnEvent (object obj, ref bool B_ignore)
	{
		base.OnEvent (obj, ref B_ignore);

		AdContentMessage adMessage = obj as AdContentMessage;
		if (adMessage == null)
			return;

		// The message is dropped unless the first registered state is active; it is not stored for
		// later.
		if (m_aStateReady.Count > 0 && m_aStateReady[0] != null && m_aStateReady[0].IsActive())
		{
			Magic.Gui.Unity.Controls.Control control = m_aStateReady[0].RootControl as Magic.Gui.Unity.Controls.Control;
			
			if (adMessage.Content != null)
			{
				BindAdResult(control, adMessage.Content);
				// Refreshes every HudIga location, not just the one in the message, and only once
				// m_hudIgaObject has been set.
				AddNodesFromGameObject(m_hudIgaObject);
			}
		}
	}

	/// <summary>
	/// Used by the handlers set in BindAdsToControls; OpenAdLink does the same for handlers set in
	/// BindAdResult.
	/// </summary>
	public void OpenAdUrl(string url, int locationId)
	{	
		AddSingletonNode<WebViewPluginManager>().OpenUrl(url);
		
		EnsureRoot<AdManagerIga>().CountClick(locationId);
	}

	public void OpenAdLink(string url, int locationId)
	{	
		AddSingletonNode<WebViewPluginManager>().OpenUrl(url);
		
		EnsureRoot<AdManagerIga>().CountClick(locationId);
	}

}// end of StateIga
