/* Stand-in for the native Opus plug-in that AudioManager imports: mono frames of 2880 float samples
   encoded into at most 4000 bytes and decoded back, over Debian's libopus. Opus takes 48000 Hz; the
   frames are coded at that rate whatever rate they were recorded at, so the samples come back as
   they went in. */
#include <opus/opus.h>

#define SAMPLE_RATE 48000
#define FRAME_SIZE 2880
#define MAX_BYTES 4000

void *CreateOpusEncoder(void)
{
	int error;
	return opus_encoder_create(SAMPLE_RATE, 1, OPUS_APPLICATION_AUDIO, &error);
}

void DestroyOpusEncoder(void *encoder)
{
	opus_encoder_destroy((OpusEncoder *)encoder);
}

void *CreateOpusDecoder(void)
{
	int error;
	return opus_decoder_create(SAMPLE_RATE, 1, &error);
}

void DestroyOpusDecoder(void *decoder)
{
	opus_decoder_destroy((OpusDecoder *)decoder);
}

/* Returns the number of bytes written, or a negative Opus error. */
int EncodeAudio(void *encoder, const float *in, unsigned char *out)
{
	return opus_encode_float((OpusEncoder *)encoder, in, FRAME_SIZE, out, MAX_BYTES);
}

/* Returns the number of samples decoded, or a negative Opus error. */
int DecodeAudio(void *decoder, const unsigned char *in, int len, float *out)
{
	return opus_decode_float((OpusDecoder *)decoder, in, len, out, FRAME_SIZE, 0);
}
