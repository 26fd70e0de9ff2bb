using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Controls tab: a prefab for every widget class besides the two the constructor builds, and
/// menu copies (layer 10) of all of them in the Control, PhysicalSensors and VirtualSensors
/// side-menu containers.
/// </summary>
public partial class TitleScene
{
	/// <summary>Widget class, its channels, then the parts its SetupForMap/CustomizeSettings look up:
	/// "path:kind" as Control builds them, plus "path:sprite:w" (a sprite w wide), "path:clipped",
	/// "path:off" (a sprite that starts hidden), ".:item" (the root takes presses) and "field=path"
	/// (an inspector field; a flag when path is empty). Virtual sensors also get VirtualParts: the
	/// Toggle button VirtualSensorComponent looks up and the warning icon.</summary>
	static readonly string[] ControlTable = {
		"UserControlButton 1 .:item Icon:sprite icon=Icon",
		"UserControlToggle 1 .:item On:off Off:sprite",
		"UserControlSlide 1 Base:sprite:360 Base/Fill:clipped Knob:item Knob/Box/Amount:text horizontal=",
		"UserControlSwipe 1 Title:text Amount:text Arrow:sprite Area:item",
		"UserControlCoords 2 Amount:text Knob:item horizontal= vertical=",
		"UserControlLines 3 Amount:text Knob:item horizontal= vertical=",
		"VirtualSensorCompass 1 Amount:text Dial:sprite",
		"VirtualSensorGPS 2 Amount:text",
		"VirtualSensorMicrophone 1 Amount:text Dial/Needle:sprite Dial/Fill:sprite",
		"VirtualSensorBrightness 1 Amount:text Light:sliced",
		"PhysicalSensorIR 0 Sensor:text Amount:text Light:sliced",
		"PhysicalSensorLED 0 Sensor:text On:off Off:sprite",
		"PhysicalSensorLight 0 Sensor:text Amount:text Light:sliced",
		"PhysicalSensorTouch 0 Sensor:text On:off Off:sprite",
		"PhysicalSensorTouchCounter 0 Sensor:text On:off Off:sprite NameLabel:text Value:text",
		"PhysicalSensorUltrasonic 0 Sensor:text Amount:text Fill:sliced"
	};

	const string VirtualParts = " Toggle:item Toggle/Off:sprite Toggle/On:sprite WarningIcon:sprite warningIcon=WarningIcon";

	partial void BuildControls()
	{
		// The constructor's accelerometer lacks only the warning icon.
		Add<tk2dSprite>(controls[0].transform, "WarningIcon");
		Parts(controls[0], "warningIcon=WarningIcon");
		foreach (string spec in ControlTable)
		{
			string[] t = spec.Split(new char[] { ' ' }, 3);
			Type type = typeof(ControlComponent).Assembly.GetType(t[0]);
			string parts = t[2] + (type.IsSubclassOf(typeof(VirtualSensorComponent)) ? VirtualParts : "");
			string built = string.Join(" ", Array.FindAll(parts.Split(' '), p => p.Contains(":") && !p.StartsWith(".")));
			object control = GetType().GetMethod("Control").MakeGenericMethod(type).Invoke(this, new object[] { int.Parse(t[1]), built });
			Parts((ControlComponent)control, parts);
			controls.Add((ControlComponent)control);
		}
		foreach (ControlComponent prefab in controls)
		{
			GameObject container = prefab is UserControlComponent ? title.ControlComponents
				: prefab is PhysicalSensorComponent ? title.PhysicalSensorComponents : title.VirtualSensorComponents;
			prefab.gameObject.SetActive(false);
			ControlComponent menu = (ControlComponent)UnityEngine.Object.Instantiate(prefab);
			prefab.gameObject.SetActive(true);
			menu.transform.parent = container.transform;
			menu.transform.localPosition = new Vector3(100, 120 - 250 * container.transform.childCount, 0);
			menu.name = prefab.name;
			menu.gameObject.layer = 10;
			menu.mapPrefab = prefab;
			menu.gameObject.SetActive(true);
		}
	}

	/// <summary>The parts Control leaves to us: root item, clipped sprites, widths and fields.</summary>
	static void Parts(ControlComponent control, string parts)
	{
		foreach (string part in parts.Trim().Split(' '))
		{
			string[] p = part.Split(':', '=');
			Transform t = p[0] == "." ? control.transform : control.transform.Find(p[0]);
			if (part.Contains("="))
			{
				System.Reflection.FieldInfo field = control.GetType().GetField(p[0]);
				field.SetValue(control, p[1].Length == 0 ? (object)true : field.FieldType == typeof(Transform)
					? (object)control.transform.Find(p[1]) : control.transform.Find(p[1]).GetComponent<tk2dSprite>());
			}
			else if (p[0] == ".")
			{
				control.gameObject.AddComponent<tk2dUIItem>();
			}
			else if (p[1] == "clipped")
			{
				t.gameObject.AddComponent<tk2dClippedSprite>();
			}
			else if (p[1] == "off")
			{
				t.gameObject.AddComponent<tk2dSprite>();
				t.gameObject.SetActive(false);
			}
			else if (p.Length > 2)
			{
				t.GetComponent<tk2dSprite>().dimensions = new Vector2(float.Parse(p[2]), 40);
			}
		}
	}

	/// <summary>Drags a new widget of that class out of its side-menu pullout (opening the Controls
	/// tab and the side tab first) and lets go at to; returns the widget it left on the map.</summary>
	public ControlComponent DropControl(string type, Vector2 to)
	{
		if (!controlMap.gameObject.activeInHierarchy)
		{
			Press(Array.Find(title.buttons, b => b.name == "Controls"));
			Settle();
			FrameLoop.RunFor(1f);
		}
		ControlComponent prefab = controls.Find(c => c.name == type);
		string tab = prefab is UserControlComponent ? "Control" : prefab is PhysicalSensorComponent ? "PhysicalSensors" : "VirtualSensors";
		List<ControlComponent> before = new List<ControlComponent>(controlMap.componentList);
		Drag(Corner(PulloutItem(tab, type)), to);
		return controlMap.componentList.Find(c => !before.Contains(c));
	}

	/// <summary>A point on a widget's body clear of its knob, stick or other parts.</summary>
	public static Transform Corner(Component widget)
	{
		Transform corner = widget.transform.Find("Corner");
		return corner != null ? corner : Go("Corner", widget.transform, 80, 80).transform;
	}
}
