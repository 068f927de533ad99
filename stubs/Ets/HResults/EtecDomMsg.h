// Stand-in for the host's message header of the project database, read by the plug-in's
// HResultsParser from the HResults folder next to its assembly. It holds only the codes the stand-in
// host raises, with texts of its own (not the host's file), in the layout of the message compiler:
// the message id, the message text (ending in %0) and the #define.
#pragma once

//
// MessageId: ETECDOM_E_NO_DEVICE
//
// MessageText:
//
//  The download names no device of the project.%0
//
#define ETECDOM_E_NO_DEVICE              ((HRESULT)0xC0050101L)
