// Stand-in for the host's header of the bus access error codes, read by the plug-in's HResultsParser
// from the HResults folder next to its assembly. It holds only the codes the stand-in host raises,
// with texts of its own (not the host's file). Each entry: a comment that names the code and closes
// the block comment, the text, an empty comment line and the #define.
#pragma once

/*
// FALCON_E_NO_ANSWER
//   */
//  No device answers at the address of the device. Check that the device is connected to the bus.
//
#define FALCON_E_NO_ANSWER ((HRESULT)0xC0030101L)

/*
// FALCON_E_ACCESS_REFUSED
//   */
//  The device refused the access: the property or memory does not exist in the device, cannot be
//  written, or the device cannot carry out the request now.
//
#define FALCON_E_ACCESS_REFUSED ((HRESULT)0xC0030102L)
