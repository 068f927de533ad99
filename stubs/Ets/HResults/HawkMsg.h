// Stand-in for the host's message header of the download engine, read by the plug-in's
// HResultsParser from the HResults folder next to its assembly. It holds only the codes the stand-in
// host raises, with texts of its own (not the host's file), in the layout of the message compiler:
// the message id, the message text (ending in %0) and the #define.
#pragma once

//
// MessageId: HAWK_E_COMPARE_FAILED
//
// MessageText:
//
//  A value read back from the device differs from the value expected: the device is not of the
//  manufacturer, application program or load state of the project's device.%0
//
#define HAWK_E_COMPARE_FAILED            ((HRESULT)0xC0042B09L)
