/*
 * Extends the base comm object with multi-language name, description and long description texts.
 * The base constructor receives the "default" translations, while the overridden getters and
 * setters read and write the text for Constants.lang. convertFromSettingComObj builds one of these
 * from a plain SettingComObj, copying its texts as default translations and replaying its state
 * through the dialog-aware setters. The static helpers walk comm objects in key order, first
 * within a channel and then across later channels of any EEP and device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using EIBA.Interop.EtecDOM;
using JaldeLor.Controller.Events;
using JaldeLor.Controller.Events.Args;
using JaldeLor.Model.EnOcean_Semantics;
using JaldeLor.Utilities;

namespace JaldeLor.Model
{
   [Serializable]
   public class SettingComObj_v2 : SettingComObj
   {
      private MultiLanguageText name_MLT;
      private MultiLanguageText description_MLT;
      private MultiLanguageText longDescription_MLT;
      private SettingChannel_v2 ch_v2;
      /// <summary>
      /// Starts empty; get_listOfColleagues reads the otherTargets_v2 of each entry.
      /// </summary>
      public SettingFunctionParameterUserControl_v2[] userControls_v2;
      /// <summary>
      /// Starts false in both the constructor and the converter; within this class only
      /// set_reportOnlyIfEnoceanValueHasChanged changes it.
      /// </summary>
      private bool reportOnlyIfEnoceanValueHasChanged;

      /// <summary>
      /// The base receives each text's "default" translation, so the base state holds the default
      /// language while the overrides below answer in Constants.lang. name_MLT and the other texts
      /// must be non-null, because they are read before the body runs.
      /// </summary>
      public SettingComObj_v2(Settings_v2 settings, SettingChannel_v2 ch_v2, bool active, bool defaultActive, MultiLanguageText name_MLT,
         SettingDPT dpt, short index, short realETSindex,
         MultiLanguageText description_MLT, MultiLanguageText longDescription_MLT, SettingConversion conversion,
         bool commEna = true, bool readEna = true, bool writeEna = true, bool transEna = true, bool updEna = true,
         EtecTransmissionPriority transPri = EtecTransmissionPriority.EtecTransmissionPriorityLow) :
         base(settings, ch_v2, active, defaultActive, name_MLT.get_translationText("default"), dpt, index, realETSindex,
            description_MLT.get_translationText("default"), longDescription_MLT.get_translationText("default"), conversion, commEna, readEna, writeEna, transEna, updEna, transPri)
      {
         this.name_MLT = name_MLT;
         this.description_MLT = description_MLT;
         this.longDescription_MLT = longDescription_MLT;
         this.ch_v2 = ch_v2;
         this.userControls_v2 = new SettingFunctionParameterUserControl_v2[0];
         this.reportOnlyIfEnoceanValueHasChanged = false;
      }

      /// <summary>
      /// Re-applies activity through enable/disable with the dialog, clears the group addresses and
      /// re-adds them in the source's order, and copies the periodic reload time. The source texts
      /// are stored only as "default" translations.
      /// </summary>
      public static SettingComObj_v2 convertFromSettingComObj(configuration dialog, Settings_v2 settings_v2, SettingChannel_v2 ch_v2, SettingComObj comObj)
      {
         MultiLanguageText name_MLT = new MultiLanguageText();
         MultiLanguageText description_MLT = new MultiLanguageText();
         MultiLanguageText longDescription_MLT = new MultiLanguageText();
         name_MLT.add_translationText(comObj.get_name(), "default");
         description_MLT.add_translationText(comObj.get_description(), "default");
         longDescription_MLT.add_translationText(comObj.get_longDescription(), "default");
         SettingComObj_v2 ret = new SettingComObj_v2(settings_v2, ch_v2, comObj.isActive(), comObj.isDefaultActive(), name_MLT, comObj.get_dpt(),
            comObj.get_index(), comObj.get_realETSindex(), description_MLT, longDescription_MLT, comObj.get_conversion(),
            comObj.get_communicationEnabled(), comObj.get_readEnabled(), comObj.get_writeEnabled(), comObj.get_transmissionEnabled(), comObj.get_updateEnabled(), comObj.get_transmissionPriority());
         if (comObj.isActive()) ret.enable(dialog);
         else ret.disable(dialog);
         ret.clear_groupAddresses(dialog);
         foreach (string groupAddress in comObj.get_groupAddresses())
         {
            ret.add_groupAddress(dialog, groupAddress);
         }
         ret.set_periodicKNXaction_reloadVal_inSeconds(comObj.get_periodicKNXaction_reloadVal_inSeconds());

         ret.reportOnlyIfEnoceanValueHasChanged = false;

         return ret;
      }

      public override string get_name()
      {
         return name_MLT.get_translationText(Constants.lang);
      }

      public override void set_name(configuration dialog, string text)
      {
         // Stores the text under Constants.lang only; the default text handed to the base stays as
         // it was.
         this.name_MLT.add_translationText(text, Constants.lang);
      }

      public override string get_description()
      {
         return description_MLT.get_translationText(Constants.lang);
      }

      public override void set_description(configuration dialog, string text)
      {
         this.description_MLT.add_translationText(text, Constants.lang);
      }

      public override string get_longDescription()
      {
         return longDescription_MLT.get_translationText(Constants.lang);
      }

      public void set_longDescription(configuration dialog, string text)
      {
         this.longDescription_MLT.add_translationText(text, Constants.lang);
      }

      public MultiLanguageText get_name_MLT()
      {
         return this.name_MLT;
      }

      public MultiLanguageText get_description_MLT()
      {
         return this.description_MLT;
      }

      public MultiLanguageText get_longDescription_MLT()
      {
         return this.longDescription_MLT;
      }

      public bool get_reportOnlyIfEnoceanValueHasChanged()
      {
         return this.reportOnlyIfEnoceanValueHasChanged;
      }

      public SettingChannel_v2 get_channel_v2()
      {
         return ch_v2;
      }

      public void set_reportOnlyIfEnoceanValueHasChanged(bool reportOnlyIfEnoceanValueHasChanged)
      {
         this.reportOnlyIfEnoceanValueHasChanged = reportOnlyIfEnoceanValueHasChanged;
      }

      /// <summary>
      /// Collects the distinct comm objects that this object's user controls also target, keyed and
      /// sorted by index. ContainsValue skips an object already added, but two different objects
      /// with the same index make Add throw ArgumentException.
      /// </summary>
      private SortedList<short, SettingComObj> get_listOfColleagues()
      {
         SortedList<short, SettingComObj> ret = new SortedList<short, SettingComObj>();
         for (int i = 0; i < userControls_v2.Length; i++)
         {
            for (int j = 0; j < userControls_v2[i].otherTargets_v2.Length; j++)
            {
               SettingComObj co = userControls_v2[i].otherTargets_v2[j].co_v2;
               if (!ret.ContainsValue(co))
               {
                  ret.Add(co.get_index(), co);
               }
            }
         }
         return ret;
      }

      /// <summary>
      /// Returns the comm object after _currCo, moving on to later channels when the current one
      /// has no more. The ref arguments are updated to the channel, EEP and device where the result
      /// was found, and a null result means the walk ran out of channels. If a comm object is given
      /// without a channel, neither branch runs and the same object is returned.
      /// </summary>
      public static SettingComObj_v2 GetNextComObjectInAnyChannel(SettingComObj_v2 _currCo, ref SettingChannel_v2 _currCh, ref SettingEEP_v2 _currEep, ref SettingDevice_v2 _currDev, Settings_v2 _currSettings)
      {
         if (_currCo != null && _currCh != null) _currCo = GetNextComObjectInList(_currCo, _currCh.listOf_comObjs_v2);
         if (_currCo == null)
         {
            bool goOut = false;
            while (!goOut)
            {
               _currCh = SettingChannel_v2.GetNextChannelInAnyEEP(_currCh, ref _currEep, ref _currDev, _currSettings);
               if (_currCh == null) goOut = true;
               else
               {
                  // _currCo is null here, so this takes the first comm object of the new channel;
                  // empty channels are passed over.
                  _currCo = GetNextComObjectInList(_currCo, _currCh.listOf_comObjs_v2);
                  if (_currCo != null) goOut = true;
               }
            }
         }
         return _currCo;
      }

      /// <summary>
      /// Walks the values in key order. With no current object it returns the first value, or null
      /// for an empty list; otherwise it returns the value right after the first entry equal to the
      /// current one. For example, keys 1, 3, 7 with the current object at 3 return the object at
      /// 7, and a current object that is last or absent returns null.
      /// </summary>
      public static SettingComObj_v2 GetNextComObjectInList(SettingComObj_v2 _currComObj, SortedList<int, SettingComObj_v2> _sortedList)
      {
         SettingComObj_v2 ret = null;
         bool reachedCurrent = false;
         foreach (SettingComObj_v2 co in _sortedList.Values)
         {
            if (_currComObj == null)
            {
               ret = co;
               break;
            }
            else if (co.Equals(_currComObj))
            {
               reachedCurrent = true;
            }
            else if (reachedCurrent)
            {
               ret = co;
               break;
            }
         }
         return ret;
      }
   }
}
