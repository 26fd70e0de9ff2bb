/*
 * Turns code components into an Arduino sketch. GenerateCode resets the shared state, gathers
 * global definitions and method bodies, and lets components register sensor ports. It then writes
 * init calls for those ports and fills the placeholders of a base sketch loaded from Resources.
 * Indentation, loop names and port lists are static and shared, so Line, AddTab and the Add
 * methods depend on Reset having run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class CodeGenerator {

  public static string userContentPrefix = "Cortex_";
  public static string userProcedure = "Proc_";
  public static string userVariable = "Var_";

  private static string newLine = "\n";
  private static string tabString = "    ";
  /// <summary>
  /// Builds the indent from tabIndex copies of four spaces, so at tabIndex 2 it yields eight
  /// spaces.
  /// </summary>
  private static string tab
  {
    get
    {
        string tabs = string.Empty;
        for (int i = tabIndex; i > 0; --i)
        {
            tabs += tabString;
        }

        return tabs;
    }
  }
  private static int tabIndex = 0;
  private static int iteratorIndex = 0;
  private static int limitIndex = 0;

  private static List<int> analogs;
  private static List<int> lights;
  private static List<int> ultrasonics;

  private static TextAsset baseSketchFile;

  public static void AddTab() {
    tabIndex++;
  }

  public static void RemoveTab() {
    tabIndex--;

    // Clamped so extra RemoveTab calls never leave a negative depth.
    if (tabIndex < 0) {
      tabIndex = 0;
    }
  }

  /// <summary>
  /// Yields i, i1, i2 and so on in call order, so nested loops get distinct names until Reset.
  /// </summary>
  public static string NextIteratorName() {
    string output = "i";
    if(iteratorIndex > 0) {
      output += iteratorIndex;
    }

    iteratorIndex++;

    return output;
  }

  public static string NextLimitName() {
    string output = "n";
    if (limitIndex > 0) {
      output += limitIndex;
    }

    limitIndex++;

    return output;
  }

  public static void Reset() {
    tabIndex = 0;
    iteratorIndex = 0;
    limitIndex = 0;

    // The Add methods and GenerateCode's init loops need these lists, so Reset must run before
    // either.
    analogs = new List<int>();
    lights = new List<int>();
    ultrasonics = new List<int>();
  }

  /**
   *  Given a string, appends it to the current string with proper tabbing,
   *  and a new line is then added to the string.
   */
  public static string Line(string code) {
    return tab + code + newLine;
  }

  public static void AddAnalog(int portIndex) {
    // Duplicates are ignored, so each port gets a single init call however many components use it.
    if(!analogs.Contains(portIndex)) {
      analogs.Add(portIndex);
    }
  }

  public static void AddLight(int portIndex) {
    if (!lights.Contains(portIndex)) {
      lights.Add(portIndex);
    }
  }

  public static void AddUltrasonic(int portIndex) {
    if(!ultrasonics.Contains(portIndex)) {
      ultrasonics.Add(portIndex);
    }
  }

  /// <summary>
  /// The array is indexed by port from 0 to 7, and a port outside that range throws. Later loops
  /// win, so a port in both analogs and ultrasonics ends as Ultrasonic. In debug mode unregistered
  /// ports read Analog; otherwise they keep the enum's zero value.
  /// </summary>
  public static SensorType[] GetSensorTypes(bool debugMode) {
    SensorType[] sensorTypes = new SensorType[8];

    if(debugMode) {
      //turn all Sensors into analogs
      for(int i = 0, l = sensorTypes.Length; i < l; ++i) {
        sensorTypes[i] = SensorType.Analog;
      }
    }

    if(analogs != null) {
      foreach (int portIndex in analogs) {
        sensorTypes[portIndex] = SensorType.Analog;
      }
    }
    
    //Lights are only output! ;)
    if (lights != null) {
      foreach (int portIndex in lights) {
        sensorTypes[portIndex] = SensorType.LED;
      }
    }

    if(ultrasonics != null) {
      foreach (int portIndex in ultrasonics) {
        sensorTypes[portIndex] = SensorType.Ultrasonic;
      }
    }
    
    return sensorTypes;
  }

  public static string GenerateCode(System.Collections.Generic.List<CodeComponent> procedureComponents, System.Collections.Generic.List<CodeComponent> variableComponents, System.Collections.Generic.List<ControlComponent> physicalSensorComponents) {
    Reset();

    string variables = string.Empty;

    bool newLineAdded = false;
    //DEFINE GLOBAL VARIABLES FIRST!
    foreach (CodeComponent c in variableComponents) {
      if (c is CodeMakeGlobal) {
        // The blank line is added once, before the first global, so with no globals the section
        // stays empty.
        if (!newLineAdded) {
          variables += Line(string.Empty);
          newLineAdded = true;
        }
        variables += c.GenerateDefinition ();
      }
    }

    string methods = string.Empty;

    //main and procedures stuff
    foreach (CodeComponent c in procedureComponents) {
      if(c is CodeMain || c is CodeProcedure) {
        methods += c.GenerateCode();
        methods += Line(string.Empty);
        // Init runs after the body is generated. Any port registered here or by the sensor
        // components below gets an init line.
        c.GenerateInit();
      }
    }

    foreach (PhysicalSensorComponent c in physicalSensorComponents) {
      c.GenerateInit();
    }

    // Reset so the init block starts at one tab, whatever depth code generation left behind.
    tabIndex = 0;
    
    string init = Line(string.Empty);
    AddTab();
    init += Line("brain.init();");
    foreach(int index in analogs) {
      init += Line("brain.initSensor("+index+");");
    }

    foreach(int index in lights) {
      init += Line("brain.initLight("+index+");");
    }

    foreach(int index in ultrasonics) {
      init += Line("brain.initUltrasonic("+index+");");
    }
    RemoveTab();

    // Loaded once and kept in a static field for later calls.
    if(baseSketchFile == null) {
      baseSketchFile = Resources.Load("Arduino/base_sketch") as TextAsset;
    }

    string sketch = baseSketchFile.text;
    // Tabs become four spaces to match Line's indentation before the placeholders are filled.
    sketch = sketch.Replace("\t", tabString);
    sketch = sketch.Replace("%VARIABLES%", variables);
    sketch = sketch.Replace("%INIT%", init);
    sketch = sketch.Replace("%METHODS%", methods);
    
    

    return sketch;
  }

}
