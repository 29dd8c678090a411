/*
 * Stand-in for the packet filter driver's library (IPFilter), for running IPFilterGUI off
 * Windows. The driver itself, a device, is not rebuilt: this filters nothing and logs nothing.
 * GetPacket hands on the machine's real IPv4 packets, read without blocking from a Linux packet
 * socket (root only; without it there are no packets). The rule block is kept in one file,
 * $IPFILTER_RULES or else /var/tmp/IPFilter.rules; no file means no rules.
 */
#include <stdio.h>
#include <stdlib.h>
#include <sys/socket.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <linux/if_ether.h>
#include <linux/if_packet.h>

static int sock = -1;

static const char *RulesFile(void)
{
	const char *file = getenv("IPFILTER_RULES");
	return file ? file : "/var/tmp/IPFilter.rules";
}

/* 0 when no packet waits; else 1, with desc laid out as IPMonitor.tmr_Tick reads it. */
int GetPacket(unsigned int *desc)
{
	unsigned char buf[65536];
	struct sockaddr_ll from;
	socklen_t fromlen;
	int len, hlen;

	if(sock < 0)
		/* ETH_P_ALL, since a socket of ETH_P_IP alone is not handed outgoing packets. */
		sock = socket(AF_PACKET, SOCK_DGRAM | SOCK_NONBLOCK, htons(ETH_P_ALL));
	if(sock < 0)
		return 0;

	do
	{
		fromlen = sizeof(from);
		len = recvfrom(sock, buf, sizeof(buf), 0, (struct sockaddr *)&from, &fromlen);
		if(len < 0)
			return 0;
	}
	while(from.sll_protocol != htons(ETH_P_IP) || len < 20 || (buf[0] >> 4) != 4);

	hlen = (buf[0] & 15) * 4;
	desc[0] = buf[12] | buf[13] << 8 | buf[14] << 16 | (unsigned int)buf[15] << 24;
	desc[1] = buf[16] | buf[17] << 8 | buf[18] << 16 | (unsigned int)buf[19] << 24;
	desc[2] = 0;
	desc[3] = 0;
	if((buf[9] == IPPROTO_TCP || buf[9] == IPPROTO_UDP) && len >= hlen + 4)
	{
		desc[2] = buf[hlen] << 8 | buf[hlen+1];
		desc[3] = buf[hlen+2] << 8 | buf[hlen+3];
	}
	desc[4] = buf[2] << 8 | buf[3];
	desc[5] = from.sll_ifindex;
	desc[6] = buf[9] | (from.sll_pkttype != PACKET_OUTGOING) << 8;
	return 1;
}

/* Copies at most size bytes of the rule block into array (none when it is NULL) and returns
 * the block's whole size. */
int GetFilters(unsigned char *array, int size)
{
	FILE *f = fopen(RulesFile(), "rb");
	long len;

	if(f == NULL)
		return 0;
	fseek(f, 0, SEEK_END);
	len = ftell(f);
	rewind(f);
	if(array != NULL)
		fread(array, 1, len < size ? len : size, f);
	fclose(f);
	return (int)len;
}

/* Replaces the rule block; 1 when it is kept, 0 when not. */
int SetFilters(const unsigned char *array, int size)
{
	FILE *f = fopen(RulesFile(), "wb");
	int ok;

	if(f == NULL)
		return 0;
	ok = fwrite(array, 1, size, f) == (size_t)size;
	return fclose(f) == 0 && ok;
}
